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
    VALIDATION_SKIPPED = 2,
    // The names CardData uses: a manual entry, a validated (automatic) address, a skipped (optional) validation.
    VALIDATION_MANUAL = MANUAL_ENTRY,
    VALIDATION_AUTOMATIC = VALIDATED,
    VALIDATION_OPTIONAL = VALIDATION_SKIPPED
  }

  public enum GENDER
  {
    UNKNOWN = 0,
    MALE = 1,
    FEMALE = 2,
    // The names the hot seats use for "no gender filter".
    ALL = UNKNOWN,
    None = UNKNOWN
  } //gender

  public enum CONTACT_METHODS
  {
    NO_PREFERENCE = 0,
    EMAIL = 1,
    MAILING_ADDRESS = 2,
    TEXTING = 3,
    // The names CardData uses; a call is numbered next.
    CM_NONE = NO_PREFERENCE,
    CM_EMAIL = EMAIL,
    CM_MAILING_ADDRESS = MAILING_ADDRESS,
    CM_SMS_TEXT = TEXTING,
    CM_CALL = 4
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
    MONTHLY = 5,
    // Grouping by day of the week (SqlStatistics.cs).
    BY_WEEK_DAY = 6
  }

  public enum ENUM_CREDITS_DIRECTION
  {
    /// <summary>
    /// Implicit values 0, 1 and 2, so inserting a member shifts every stored code after it.
    /// </summary>
    None,
    Recharge,
    Redeem,
    // The name AccountsRedeem gives the redeem direction.
    FROM_CARD_TO_EXTERNAL = Redeem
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
    Letter = 2,
    // Name WinLossStatement.cs gives the letter size (Spanish "carta").
    CARTA = Letter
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
