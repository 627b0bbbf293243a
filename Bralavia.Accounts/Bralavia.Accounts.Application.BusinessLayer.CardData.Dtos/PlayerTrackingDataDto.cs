// PlayerTrackingDataDto: the holder data of an account (name, documents, birth date) that the
// blacklist checks compare.
using System;
using Bralavia.Constants.Legacy;

namespace Bralavia.Accounts.Application.BusinessLayer.CardData.Dtos
{
  public class PlayerTrackingDataDto
  {
    public Int64 AccountId { get; set; }
    public String HolderName { get; set; }
    public String HolderName1 { get; set; }
    public String HolderName2 { get; set; }
    public String HolderName3 { get; set; }
    public ACCOUNT_HOLDER_ID_TYPE HolderIdType { get; set; }
    public String HolderId { get; set; }
    public ACCOUNT_HOLDER_ID_TYPE HolderId1Type { get; set; }
    public String HolderId1 { get; set; }
    public ACCOUNT_HOLDER_ID_TYPE HolderId2Type { get; set; }
    public String HolderId2 { get; set; }
    public DateTime HolderBirthDate { get; set; }
  } // PlayerTrackingDataDto
}
