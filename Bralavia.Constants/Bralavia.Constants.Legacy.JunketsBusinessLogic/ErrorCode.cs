namespace Bralavia.Constants.Legacy.JunketsBusinessLogic
{
  // ErrorCode: result of checking a junket flyer code (JunketsBusinessLogic.ErrorFlyer). The numbers
  // of the 005 copy (005_WELVOLIACommon/src/Junkets/ErrorCode.cs: Valid 0, NotExist 1, Expired 2,
  // Applied 3, HasAlredy 4, Unknown 99) under the names the newer code gives them.
  public enum ErrorCode
  {
    NONE = 0,
    FLYER_NOT_EXIST = 1,
    FLYER_EXIST_BUT_EXPIRED = 2,
    FLYER_EXIST_BUT_USED = 3,
    FLYER_EXIST_BUT_CUSTOMER_HAVE_FLYER = 4,
    DATABASE_ERROR = 99
  } // ErrorCode
}
