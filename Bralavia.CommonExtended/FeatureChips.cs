using System;
using System.Data.SqlClient;
using System.Text;
using WELVOLIA.Common;
using static WELVOLIA.Common.Cage;
using Bralavia.Enums;
using Bralavia.Logger;
using Bralavia.Database;

namespace Bralavia.CommonExtended
{
  public static partial class FeatureChips
  {

    /// <summary>
    /// Gaming Tables mode from the general params, NONE if the feature is disabled
    /// </summary>
    /// <returns></returns>
    public static GT_MODE GamingTablesMode()
    {
      if (!IsFeaturesGamingTablesEnabled())
      {
        return GT_MODE.NONE;
      }

      // The stored mode is read only when both the gaming tables and cage features are on;
      // otherwise NONE is returned without reading the parameter.
      return (GT_MODE)GeneralParam.GetInt32("GamingTables", "Mode", (Int32)GT_MODE.NONE);
    }
    public static bool IsFeaturesGamingTablesEnabled()
    {
      // Both flags are required, so enabling gaming tables without the cage still counts as
      // disabled.
      return Misc_Database.IsGamingTablesEnabled() && Misc_Database.IsCageEnabled();
    }

    /// <summary>
    /// Gaming Tables are enabled and have a mode
    /// </summary>
    /// <returns></returns>
    public static bool IsGamingTablesEnabled()
    {
      // Enabled features with mode NONE still count as disabled here, so callers can rely on a
      // real mode being configured.
      return IsFeaturesGamingTablesEnabled() && GamingTablesMode() != GT_MODE.NONE;
    }

    /// <summary>
    /// This property indicates if the feature FeatureChips is enabled. (Mixture of WinUp(slots)-Chips(baccarat, roulette, etc.))
    /// </summary>
    public static bool IsFeatureChipsEnabled
    {
      get
      {
        return IsGamingTablesEnabled();
      }
    }

    /// <summary>
    /// Retrieve the description of the ChipType using the current culture.
    /// </summary>
    /// <param name="CurrencyExchangeType">Chips</param>
    /// <param name="IsoCode"></param>
    public static string GetChipTypeDescription(CurrencyExchangeType CurrencyExchangeType, string IsoCode)
    {
      // Non-chip types return an empty string here instead of reaching ConvertToChipType, which
      // would throw.
      if (IsChipsType(CurrencyExchangeType))
      {
        return GetChipTypeDescription(ConvertToChipType(CurrencyExchangeType), IsoCode);
      }

      return string.Empty;
    }

    /// <summary>
    /// Retrieve the description of the CurrencyIsoType using the current culture.
    /// </summary>
    /// <param name="CurrencyIsoType">Chip</param>
    public static string GetChipTypeDescription(CurrencyIsoType CurrencyIsoType)
    {
      // Only chip exchange types get a description; currencies, checks, cards and the like yield
      // an empty string.
      if (IsCurrencyExchangeTypeChips(CurrencyIsoType.Type))
      {
        return GetChipTypeDescription(CurrencyIsoType.Type, CurrencyIsoType.IsoCode);
      }

      return string.Empty;
    }

    /// <summary>
    /// Retrieve the description of the ChipType using the current culture.
    /// If the GP 'FeatureChips', 'ValueType.Name' is informed then will be used this value
    /// If the GP 'FeatureChips', 'NonRedeemableType.Name' is informed then will be used this value
    /// If the GP 'FeatureChips', 'ColorType.Name' is informed then will be used this value
    /// If not informed then String.Resource will be used "STR_CURRENCY_TYPE_3_ISO_X01", "STR_CURRENCY_TYPE_1002_NON_REDEEMABLE", "STR_CURRENCY_TYPE_3_ISO_X02"
    /// Depending on the selected type
    /// </summary>
    /// <param name="ChipType">Chips</param>
    /// <param name="IsoCode"></param>
    public static string GetChipTypeDescription(ChipType ChipType, string IsoCode)
    {
      var _chipName = string.Empty;

      // A null or empty IsoCode leaves the prefix empty, so RE and NR names come out without the
      // "(ISO) " part.
      if (!string.IsNullOrEmpty(IsoCode))
      {
        _chipName = "(" + IsoCode + ") ";
      }

      switch (ChipType)
      {
        // Color chips never get the ISO prefix, unlike RE and NR; for "MXN" an RE chip reads
        // "(MXN) " plus the name, a color chip only the name.
        case ChipType.COLOR:
          return GeneralParam.GetString("FeatureChips", "ColorType.Name", Resource.String("STR_CURRENCY_TYPE_3_ISO_X02"));

        case ChipType.RE:
          return _chipName + GeneralParam.GetString("FeatureChips", "ValueType.Name", Resource.String("STR_CURRENCY_TYPE_3_ISO_X01"));

        case ChipType.NR:
          return _chipName + GeneralParam.GetString("FeatureChips", "NonRedeemableType.Name", Resource.String("STR_CURRENCY_TYPE_1002_NON_REDEEMABLE"));

        default:
          // Unknown chip types yield an empty description rather than an exception.
          return "";
      }
    }

    /// <summary>
    /// Checks if the type is enabled the general param depending on the type informed
    /// </summary>
    /// <param name="Type">The type</param>
    /// <returns></returns>
    public static bool IsChipsTypeEnabledGP(ChipType Type)
    {
      switch (Type)
      {
        case ChipType.RE:
          return Misc_Database.IsChipsValueTypeEnabled();

        case ChipType.NR:
          return Misc_Database.IsChipsNonRedeemableTypeEnabled();

        case ChipType.COLOR:
          return Misc_Database.IsChipsColorTypeEnabled();

        default:
          // Any value outside RE, NR and COLOR throws, so a new chip type must be added here as
          // well.
          throw new Exception("FeatureChips.IsChipsTypeEnabled: type not found");
      }
    }

    public static bool IsCurrencyExchangeTypeChips(CurrencyExchangeType Type)
    {
      return IsChipsType(Type);
    }
    /// <summary>
    /// Plain CASINO_CHIP is not counted as a chip type here, although ConvertToCageCurrencyType
    /// maps it to ChipsSale.
    /// </summary>
    public static bool IsChipsType(CurrencyExchangeType Type)
    {
      switch (Type)
      {
        case CurrencyExchangeType.CASINO_CHIP_RE:
        case CurrencyExchangeType.CASINO_CHIP_RE_GAMINGTABLE:
        case CurrencyExchangeType.CASINO_CHIP_NR:
        case CurrencyExchangeType.CASINO_CHIP_COLOR:
          return true;

        default:
          return false;
      }
    }

    /// <summary>
    /// Both the plain and the gaming-table redeemable exchange types collapse to RE, so converting
    /// back to an exchange type always gives CASINO_CHIP_RE.
    /// </summary>
    public static ChipType ConvertToChipType(CurrencyExchangeType Type)
    {
      switch (Type)
      {
        case CurrencyExchangeType.CASINO_CHIP_RE:
        case CurrencyExchangeType.CASINO_CHIP_RE_GAMINGTABLE:
          return ChipType.RE;

        case CurrencyExchangeType.CASINO_CHIP_NR:
          return ChipType.NR;

        case CurrencyExchangeType.CASINO_CHIP_COLOR:
          return ChipType.COLOR;

        default:
          // The error is logged before throwing so the failure is recorded even if a caller
          // swallows the exception.
          Log.Error("FeatureChips.ConvertCurrencyExchangeType: Not supported type");

          throw new Exception("FeatureChips.ConvertCurrencyExchangeType: Not supported type");
      }
    }

    public static CurrencyExchangeType ConvertToCurrencyExchangeType(ChipType Type)
    {
      switch (Type)
      {
        case ChipType.RE:
          return CurrencyExchangeType.CASINO_CHIP_RE;

        case ChipType.NR:
          return CurrencyExchangeType.CASINO_CHIP_NR;

        case ChipType.COLOR:
          return CurrencyExchangeType.CASINO_CHIP_COLOR;

        default:
          throw new Exception("FeatureChips.ConvertToCurrencyExchangeType: Not supported type");
      }
    }

    /// <summary>
    /// Any cage type that is not one of the three chip types falls back to CURRENCY instead of
    /// throwing, so bills and others come out as currency.
    /// </summary>
    public static CurrencyExchangeType ConvertToCurrencyExchangeType(CageCurrencyType Type)
    {
      switch (Type)
      {
        case CageCurrencyType.ChipsRedimible:
          return CurrencyExchangeType.CASINO_CHIP_RE;

        case CageCurrencyType.ChipsSaleWithCashIn:
          return CurrencyExchangeType.CASINO_CHIP_NR;

        case CageCurrencyType.ChipsColor:
          return CurrencyExchangeType.CASINO_CHIP_COLOR;

        default:
          return CurrencyExchangeType.CURRENCY;
      }
    }

    /// <summary>
    /// This mapping is many-to-one: checks, cards, external vouchers, escudos and electronic
    /// transfers all become Others, and both redeemable chip variants become ChipsRedimible.
    /// </summary>
    public static CageCurrencyType ConvertToCageCurrencyType(CurrencyExchangeType Type)
    {
      switch (Type)
      {
        case CurrencyExchangeType.CURRENCY:
          return CageCurrencyType.Bill;

        case CurrencyExchangeType.CHECK:
          return CageCurrencyType.Others;

        case CurrencyExchangeType.CARD:
          return CageCurrencyType.Others;

        case CurrencyExchangeType.CASINO_CHIP:
          return CageCurrencyType.ChipsSale;

        case CurrencyExchangeType.EXTERNAL_VALE:
          return CageCurrencyType.Others;

        case CurrencyExchangeType.CASINO_CHIP_RE:
          return CageCurrencyType.ChipsRedimible;

        case CurrencyExchangeType.CASINO_CHIP_NR:
          return CageCurrencyType.ChipsSaleWithCashIn;

        case CurrencyExchangeType.CASINO_CHIP_COLOR:
          return CageCurrencyType.ChipsColor;

        case CurrencyExchangeType.ESCUDOS:
          return CageCurrencyType.Others;

        case CurrencyExchangeType.ELECTRONIC_TRANSFER:
          return CageCurrencyType.Others;

        case CurrencyExchangeType.CASINO_CHIP_RE_GAMINGTABLE:
          return CageCurrencyType.ChipsRedimible;

        default:
          // Values not listed throw, so every new CurrencyExchangeType needs a case here.
          throw new Exception("FeatureChips.ConvertToCageCurrencyType: Not supported type");
      }
    }

    public static CageCurrencyType ConvertToCageCurrencyType(ChipType Type)
    {
      switch (Type)
      {
        case ChipType.RE:
          return CageCurrencyType.ChipsRedimible;

        case ChipType.NR:
          return CageCurrencyType.ChipsSaleWithCashIn;

        case ChipType.COLOR:
          return CageCurrencyType.ChipsColor;

        default:
          throw new Exception("FeatureChips.ConvertToCageCurrencyType: Type not suported.");
      }
    }

    /// <summary>
    /// Plain ChipsSale is not included, matching IsChipsType, which leaves out plain CASINO_CHIP.
    /// </summary>
    public static Boolean IsCageCurrencyTypeChips(CageCurrencyType Type)
    {
      return (Type == CageCurrencyType.ChipsRedimible ||
              Type == CageCurrencyType.ChipsSaleWithCashIn ||
              Type == CageCurrencyType.ChipsColor);
    }
  }
}
