namespace Bralavia.Vouchers.Application
{
  // The user a voucher names: id, login name and full name.
  public class UserInfo
  {
    public UserInfo(int Id, string Name)
    {
      this.Id = Id;
      this.Name = Name;
    }

    public int Id { get; set; }
    public string Name { get; set; }
    public string FullName { get; set; }
    public bool IsUserGamingTable { get; set; }
    public Bralavia.Enums.GU_USER_TYPE Type { get; set; }
    public bool IsCollectorUser { get; set; }
  } // UserInfo
}
