/*
 * Three ways to build a HostAccount; the overloads without a date leave Assigned at
 * DateTime.MinValue.
 */
namespace WELVOLIA.Common
{
  public class HostAccountFactory
  {
    public static HostAccount Create(int userID, string name, System.DateTime assigned)
    {
      return new HostAccount()
      {
        UserID = userID,
        Name = name,
        Assigned = assigned
      };
    }

    public static HostAccount Create(int userID, string name)
    {
      return new HostAccount()
      {
        UserID = userID,
        Name = name
      };
    }

    /// <summary>
    /// Empty host with UserID -1 and an empty name, the value BucketHostService treats as no
    /// assignment.
    /// </summary>
    public static HostAccount Create()
    {
      return new HostAccount()
      {
        UserID = -1,
        Name = string.Empty
      };
    }
  }
}
