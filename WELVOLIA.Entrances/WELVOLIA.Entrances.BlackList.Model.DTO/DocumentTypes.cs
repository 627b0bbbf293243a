// Kind of a document a blacklist source is asked about; INTERNALACCOUNT is the customer's account id.
namespace WELVOLIA.Entrances.BlackList.Model.DTO
{
  public enum DocumentTypes
  {
    INTERNALACCOUNT = 0
  } // DocumentTypes
}
