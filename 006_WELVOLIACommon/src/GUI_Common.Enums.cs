using System.Drawing.Imaging;
using System.Windows.Forms;

using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.ServiceProcess;


namespace Bralavia.Constants.Legacy
{
  public enum ADDRESS_VALIDATION
  {
    MANUAL_ENTRY = 0,
    VALIDATED = 1,
    VALIDATION_SKIPPED = 2
  }

  public enum GENDER
  {
    UNKNOWN = 0,
    MALE = 1,
    FEMALE = 2
  } //gender

  public enum CONTACT_METHODS
  {
    NO_PREFERENCE = 0,
    EMAIL = 1,
    MAILING_ADDRESS = 2,
    TEXTING = 3
  }

  public enum HOT_SEAT_FLAG_TYPE
  {
    AWARDED = 0,
    REQUIRED = 1,
    PREASSIGNED = 2
  } // HOT_SEAT_FLAG_TYPE

  public enum ENUM_HANDPAY_AUTO_PAY_MODE
  {
    DISABLED = 0,
    /// <summary>
    /// Implicitly 1, one more than DISABLED.
    /// </summary>
    ENABLED
  }

  public enum GroupDateFilter
  {
    NO_FILTER = 0,
    HOURLY = 1,
    G24_HOUR = 2,
    DAILY = 3,
    WEEKLY = 4,
    MONTHLY = 5
  }

  public enum ENUM_CREDITS_DIRECTION
  {
    /// <summary>
    /// Implicit values 0, 1 and 2, so inserting a member shifts every stored code after it.
    /// </summary>
    None,
    Recharge,
    Redeem
  }

  public enum ChipSaleType
  {
    CashDeskSale,
    RegisterTableSale
  } // ChipSaleType

  public enum ENUM_HOW_TO_GET_THERE_ITEM_TYPE
  {
    TYPE_TELEPHONE = 1,
    TYPE_EMAIL = 2
  }

  public enum PageSize
  {
    A4 = 0,
    A5 = 1,
    Letter = 2
  }

  #region Enums

  public enum ENUM_AML_REQUEST_PERMISSION_TO_EXCEED_LIMIT
  {
    Never = 0,
    OnlyWhenCross = 1,
    Always = 2

  };

  public enum LastBillTicketsSource
  {
    IN      = 1,
    OUT     = 2,
    /// <summary>
    /// Adding the codes gives 3, which works as a combined source only because IN and OUT are
    /// separate bits.
    /// </summary>
    INOUT   = IN + OUT
  }

  #endregion
}
