// Kind of a document a blacklist source is asked about; INTERNALACCOUNT is the customer's account id,
// sent under key 2 (Customers.CheckBlackList: _ids_data.Add(2, AccountId); the older copy reads key 2).
namespace WELVOLIA.Entrances.BlackList.Model.DTO
{
  public enum DocumentTypes
  {
    INTERNALACCOUNT = 2
  } // DocumentTypes
}
