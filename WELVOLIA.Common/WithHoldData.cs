/*
 * Copies an account's holder identity, documents, names, level, birth date and gender from a
 * CardData's player tracking, and builds the holder's full name in two formats, one for
 * withholding and one for the account holder.
 */
using System;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{  
  public class WithholdData
  {
    public Int64 AccountId;
    public String HolderId;
    public String HolderId1;
    public String HolderId2;
    public ACCOUNT_HOLDER_ID_TYPE HolderIdType;
    public Int64 HolderDocumentId1;
    public Int64 HolderDocumentId2;
    public String HolderName1;
    public String HolderName2;
    public String HolderName3;
    public String HolderName4;
    public String HolderFullName;
    public Int32 HolderLevel;
    public DateTime HolderBirthDate;
    public Int32 HolderGender;
    public Int32 AmpPlayerIsNational;
    /// <summary>
    /// AmpPlayerZip, AmpPlayerFiscalID and AmpPlayerIsNational are set by neither constructor; the
    /// two strings start empty rather than null.
    /// </summary>
    public String AmpPlayerZip = "";
    public String AmpPlayerFiscalID = "";
    
    public String WithholdingHolderName
    {
      get
      {
        // Both name properties pass HolderName3, HolderName1 and HolderName2 in that order and
        // differ only in FULL_NAME_TYPE; HolderName4 is not used.
        return CardData.FormatFullName(FULL_NAME_TYPE.WITHHOLD, this.HolderName3, this.HolderName1, this.HolderName2);
      }
    }
    public String AccountHolderName
    {
      get
      {
        return CardData.FormatFullName(FULL_NAME_TYPE.ACCOUNT_HOLDER, this.HolderName3, this.HolderName1, this.HolderName2);
      }
    }

    /// <summary>
    /// Card and its PlayerTracking must be non-null, since every copied field is read from them.
    /// </summary>
    public WithholdData(CardData Card)
    {
      AccountId = Card.AccountId;
      HolderIdType = Card.PlayerTracking.HolderIdType;
      HolderId = Card.PlayerTracking.HolderId;
      HolderId1 = Card.PlayerTracking.HolderId1;
      HolderId2 = Card.PlayerTracking.HolderId2;
      HolderDocumentId1 = Card.PlayerTracking.HolderDocumentId1 ;
      HolderDocumentId2 = Card.PlayerTracking.HolderDocumentId2 ;
      HolderName1 = Card.PlayerTracking.HolderName1 ;
      HolderName2 = Card.PlayerTracking.HolderName2 ;
      HolderName3 = Card.PlayerTracking.HolderName3 ;
      HolderName4 = Card.PlayerTracking.HolderName4 ;
      HolderFullName = Card.PlayerTracking.HolderName;
      HolderLevel = Card.PlayerTracking.CardLevel;
      HolderBirthDate = Card.PlayerTracking.HolderBirthDate;
      HolderGender = Card.PlayerTracking.HolderGender;
    }



    /// <summary>
    /// Leaves every field at its default, for callers that fill the fields themselves.
    /// </summary>
    public WithholdData()
    { }

  }
}
