// One blacklist entry found for a customer, as a blacklist source returns it. The list fields
// (ListName, Message, ReasonTypeList, ReasonDescriptionList) hold several values separated by '\'.
using System;

namespace WELVOLIA.Entrances.BlackList.Model.DTO
{
  [Serializable]
  public class CustomersResult
  {
    public String CustomerFullName { get; set; }
    public Int32 CustumerDocType { get; set; }
    public String CustumerDocNmbr { get; set; }
    public DateTime ExclusionDate { get; set; }
    public Int32 ReasonType { get; set; }
    public String ReasonDescription { get; set; }
    public String ReasonTypeList { get; set; }
    public String ReasonDescriptionList { get; set; }
    public Int32 BlackListSource { get; set; }
    public String ListName { get; set; }
    public Int32 ListId { get; set; }
    public String Message { get; set; }
    public Boolean NotPermittedToEnter { get; set; }
  } // CustomersResult
}
