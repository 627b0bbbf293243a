// CardDataBusinessLogic: the texts of the card holder data (gender, marital status), from the
// resource strings the 005 CardData.GenderString and MaritalStatusString use. Gender 1 is male and 2
// female, as the holder data code compares them.
using System;
using Bralavia.Accounts.Application.BusinessLayer.CardData.Interfaces;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.CardData
{
  /// <summary>
  /// Maps codes to localized texts through Resource.String. There is no database work, so these
  /// methods need no transaction.
  /// </summary>
  public class CardDataBusinessLogic : ICardDataBusinessLogic
  {
    /// <summary>
    /// Codes 1 and 2 are the only genders with a text; any other value gives String.Empty.
    /// </summary>
    public const Int32 GENDER_MALE = 1;
    public const Int32 GENDER_FEMALE = 2;

    /// <summary>
    /// Stored by the constructor; neither mapping method uses it.
    /// </summary>
    private readonly ILogger m_logger;

    public CardDataBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CardDataBusinessLogic

    /// <summary>
    /// Example: GenderString(2) returns the female resource text, and GenderString(0) falls to the
    /// default and returns String.Empty.
    /// </summary>
    public String GenderString(Int32 Gender)
    {
      switch (Gender)
      {
        case GENDER_MALE:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_MALE");

        case GENDER_FEMALE:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_GENDER_FEMALE");

        default:
          return String.Empty;
      }
    } // GenderString

    /// <summary>
    /// Eight named statuses map one to one to resource keys. Any other value, such as an unknown
    /// integer cast to the enum, returns String.Empty.
    /// </summary>
    public String MaritalStatusString(ACCOUNT_MARITAL_STATUS MaritalStatus)
    {
      switch (MaritalStatus)
      {
        case ACCOUNT_MARITAL_STATUS.SINGLE:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_SINGLE");

        case ACCOUNT_MARITAL_STATUS.MARRIED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_MARRIED");

        case ACCOUNT_MARITAL_STATUS.DIVORCED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_DIVORCED");

        case ACCOUNT_MARITAL_STATUS.WIDOWED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_WIDOWED");

        case ACCOUNT_MARITAL_STATUS.UNMARRIED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_UNMARRIED");

        case ACCOUNT_MARITAL_STATUS.OTHER:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_OTHER");

        case ACCOUNT_MARITAL_STATUS.UNSPECIFIED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_UNSPECIFIED");

        case ACCOUNT_MARITAL_STATUS.ANNULED:
          return Resource.String("STR_FRM_PLAYER_TRACKING_CB_MARITAL_ANNULED");

        default:
          return String.Empty;
      }
    } // MaritalStatusString
  } // CardDataBusinessLogic
}
