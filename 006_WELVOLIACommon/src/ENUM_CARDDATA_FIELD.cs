namespace Bralavia.Constants.Legacy
{
  public enum ENUM_CARDDATA_FIELD
  {
    /// <summary>
    /// Values are kept as fixed numbers rather than declaration order, so new fields must take the
    /// next free number.
    /// </summary>
    NONE              =  0,
    BIRTHDATE         =  1,
    WEDDING_DATE      =  2,
    MARITAL_STATUS    =  3,
    ID                =  4,
    ID1               =  5,
    ID2               =  6,
    DOC_TYPE          =  7,
    DOC_SCAN          =  8,
    GENDER            =  9,
    /// <summary>
    /// NAME3 and NAME4 come before NAME1 and NAME2 in numbering, so ordering by value does not
    /// follow the name suffix.
    /// </summary>
    NAME3             = 10,
    NAME4             = 11,
    NAME1             = 12,
    NAME2             = 13,
    EMAIL1            = 14,
    EMAIL2            = 15,
    TWITTER           = 16,
    COUNTRYPHONECODE  = 17,
    PHONE1            = 18,
    PHONE2            = 19,
    STREET            = 20,
    COLONY            = 21,
    DELEGATION        = 22,
    CITY              = 23,
    ZIP               = 24,
    PIN               = 25,
    COMMENTS          = 26,
    OCCUPATION        = 27,
    NATIONALITY       = 28,
    FEDERAL_ENTITY    = 29,
    ADDRESS_COUNTRY   = 30,
    BIRTH_COUNTRY     = 31,
    EXTERNAL_NUMBER   = 32,
    BENEFICIARY_ID1   = 33,
    BENEFICIARY_ID2   = 34, 
    ISVIP             = 35,
    DOCUMENT          = 36,
    PHOTO             = 37,
    FACEBOOK          = 38,
    /// <summary>
    /// Fields 41 to 48 mirror the address fields 20 to 24 and 29 to 30 for the alternative address.
    /// </summary>
    ALTERNATIVEADDRESS= 39,
    EXPIRATION_DOC_DATE=40,
    STREET2           = 41,
    COLONY2           = 42,
    DELEGATION2       = 43,
    CITY2             = 44,
    ZIP2              = 45,
    FEDERAL_ENTITY2   = 46,
    EXTERNAL_NUMBER2  = 47,
    ADDRESS_COUNTRY2  = 48,
    /// <summary>
    /// Fields 49 to 54 hold contact preferences rather than personal data.
    /// </summary>
    AUTHORIZED_CONTACT = 49,  
    EMAIL_CONTACT      = 50,    
    MAILING_CONTACT    = 51,   
    SMS_CONTACT        = 52,  
    ACCOUNT_ID         = 53,
    PREFERRED_CONTACT  = 54,
    SSN                = 55,
  }

}
