/*
 * Holds one internal block-list entry: its ID, account, inclusion date, reason code and reason
 * description.
 */
namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class BlackListInternal
  {
    public long BlackListInternalId { get; set; }
    public long AccountId { get; set; }
    public System.DateTime InclusionDate { get; set; }
    public short Reason { get; set; }
    public string ReasonDescription { get; set; }
  }
}
