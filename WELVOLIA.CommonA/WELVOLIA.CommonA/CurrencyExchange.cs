// A currency of the exchange configuration (CURRENCY_EXCHANGE) as the cashier uses it: reading it (the exchange
// of an amount with its commission and NR2, ApplyExchange, stands in its base WELVOLIA.Common.CurrencyExchange).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Globalization;
using System.Text;
using Bralavia.Database;
using Bralavia.Enums;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace WELVOLIA.CommonA
{
  public partial class CurrencyExchange : Bralavia.CommonExtended.CurrencyExchange
  {
    #region Public Methods

    /// <summary>
    /// Hides the base factory with new, so a call through this class returns the cashier type and
    /// not a Bralavia.CommonExtended.CurrencyExchange.
    /// </summary>
    public static new CurrencyExchange Create()
    {
      return new CurrencyExchange();
    } // Create

    /// <summary>
    /// For callers without a transaction: the read runs inside a DB_TRX of its own, and the using
    /// block ends it once the result is returned.
    /// </summary>
    public static Boolean ReadCurrencyExchange(CurrencyExchangeType Type, String IsoCode, out CurrencyExchange CurrencyExchange)
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return ReadCurrencyExchange(Type, IsoCode, out CurrencyExchange, _db_trx.SqlTransaction);
      }
    } // ReadCurrencyExchange

    // Reads the configuration of one currency and type. When there is none, the result is an empty currency of
    // that code and type (change rate 1, no commission) and false is returned.
    public static Boolean ReadCurrencyExchange(CurrencyExchangeType Type, String IsoCode, out CurrencyExchange CurrencyExchange, SqlTransaction Trx)
    {
      StringBuilder _sb;

      // The out value is built before the query, so every return, including false after a missing
      // row or an exception, hands back a currency with the requested type and code.
      CurrencyExchange = new CurrencyExchange();
      CurrencyExchange.m_type = Type;
      CurrencyExchange.m_currency_code = IsoCode;

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   ISNULL(CE_DESCRIPTION, '')       ");
        _sb.AppendLine("        , CE_CHANGE                        ");
        _sb.AppendLine("        , CE_NUM_DECIMALS                  ");
        _sb.AppendLine("        , CE_VARIABLE_COMMISSION           ");
        _sb.AppendLine("        , CE_FIXED_COMMISSION              ");
        _sb.AppendLine("        , CE_VARIABLE_NR2                  ");
        _sb.AppendLine("        , CE_FIXED_NR2                     ");
        _sb.AppendLine("        , CE_STATUS                        ");
        _sb.AppendLine("        , CE_FORMATTED_DECIMALS            ");
        _sb.AppendLine("   FROM   CURRENCY_EXCHANGE                ");
        _sb.AppendLine("  WHERE   CE_TYPE              = @pType    ");
        _sb.AppendLine("    AND   CE_CURRENCY_ISO_CODE = @pIsoCode ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          _cmd.Parameters.Add("@pType", SqlDbType.Int).Value = (Int32)Type;
          // A null IsoCode is sent as an empty string and not as a null parameter value, so the
          // query runs and simply finds no row.
          _cmd.Parameters.Add("@pIsoCode", SqlDbType.NVarChar).Value = IsoCode ?? String.Empty;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            // No row: false, with only the type and code filled in.
            if (!_reader.Read())
            {
              return false;
            }

            // CE_DESCRIPTION is wrapped in ISNULL in the query, so GetString(0) never meets
            // DBNull; GetDescription also receives the type and code.
            CurrencyExchange.Description = GetDescription(Type, IsoCode, _reader.GetString(0));
            // Each numeric column stays null on a database NULL instead of becoming 0, so a
            // missing rate can be told apart from a zero rate; GetExchange relies on this.
            CurrencyExchange.ChangeRate = _reader.IsDBNull(1) ? (Decimal?)null : Convert.ToDecimal(_reader[1]);
            CurrencyExchange.Decimals = _reader.IsDBNull(2) ? (Int32?)null : Convert.ToInt32(_reader[2]);
            CurrencyExchange.VariableComission = _reader.IsDBNull(3) ? (Decimal?)null : Convert.ToDecimal(_reader[3]);
            CurrencyExchange.FixedComission = _reader.IsDBNull(4) ? (Decimal?)null : Convert.ToDecimal(_reader[4]);
            CurrencyExchange.VariableNR2 = _reader.IsDBNull(5) ? (Decimal?)null : Convert.ToDecimal(_reader[5]);
            CurrencyExchange.FixedNR2 = _reader.IsDBNull(6) ? (Decimal?)null : Convert.ToDecimal(_reader[6]);
            // A NULL status reads as disabled.
            CurrencyExchange.Status = !_reader.IsDBNull(7) && Convert.ToBoolean(_reader[7]);
            // A NULL CE_FORMATTED_DECIMALS falls back to DEFAULT_FORMATTED_DECIMALS, so
            // FormattedDecimals always has a value after a row is read.
            CurrencyExchange.FormattedDecimals = _reader.IsDBNull(8) ? DEFAULT_FORMATTED_DECIMALS : Convert.ToInt32(_reader[8]);
          }
        }

        return true;
      }
      catch (Exception _ex)
      {
        // Any exception is logged and swallowed, including a null Trx, since Trx.Connection is
        // read inside the try. The method then returns false with whatever fields were set before
        // the failure.
        Log.Exception(_ex);
      }

      return false;
    } // ReadCurrencyExchange

    // The amount in ToIsoCode: through the national currency, with the change rates of both currencies
    // (Type CURRENCY); the same code, or a currency not configured, leaves the amount as it is.
    public static Currency GetExchange(Currency Amount, String FromIsoCode, String ToIsoCode, SqlTransaction Trx)
    {
      CurrencyExchange _from;
      CurrencyExchange _to;
      Decimal _national;

      // Codes are compared ignoring case. With equal codes the amount comes back as it is, with no
      // read and no rounding.
      if (String.Equals(FromIsoCode, ToIsoCode, StringComparison.OrdinalIgnoreCase))
      {
        return Amount;
      }

      // The conversion runs in Decimal in two steps: multiply by the source rate to reach national
      // currency, then divide by the target rate. For example, 100 at rate 20 to a currency at
      // rate 10 gives 100 × 20 = 2000 national, then 2000 / 10 = 200.
      _national = (Decimal)Amount;

      if (!String.Equals(FromIsoCode, GetNationalCurrency(), StringComparison.OrdinalIgnoreCase))
      {
        // An unconfigured source logs a warning and returns the original Amount, still in
        // FromIsoCode.
        if (!ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, FromIsoCode, out _from, Trx))
        {
          Log.Warning(String.Format("GetExchange: currency {0} is not configured.", FromIsoCode));

          return Amount;
        }
        // A configured source with a null rate counts as rate 1.
        _national = _national * (_from.ChangeRate ?? 1m);
      }

      if (!String.Equals(ToIsoCode, GetNationalCurrency(), StringComparison.OrdinalIgnoreCase))
      {
        // The target must be configured and have a non-null, non-zero rate before it divides.
        // Otherwise the amount comes back unconverted, so a zero rate never reaches the division.
        if (!ReadCurrencyExchange(CurrencyExchangeType.CURRENCY, ToIsoCode, out _to, Trx) || (_to.ChangeRate ?? 0) == 0)
        {
          Log.Warning(String.Format("GetExchange: currency {0} is not configured.", ToIsoCode));

          return Amount;
        }
        _national = _national / _to.ChangeRate.Value;
      }

      // The result is rounded to DEFAULT_FORMATTED_DECIMALS with midpoints away from zero; with 2
      // decimals, 12.345 would become 12.35.
      return Math.Round(_national, DEFAULT_FORMATTED_DECIMALS, MidpointRounding.AwayFromZero);
    } // GetExchange

    // A balance in ToIsoCode: each of its amounts exchanged as above (MultiPromos.ReadPlayableBalance).
    public static WELVOLIA.Common.MultiPromos.AccountBalance GetExchange(WELVOLIA.Common.MultiPromos.AccountBalance Amount, String FromIsoCode, String ToIsoCode, SqlTransaction Trx)
    {
      WELVOLIA.Common.MultiPromos.AccountBalance _exchanged;

      // The copy starts from new AccountBalance(Amount), and only the four amounts below are
      // exchanged. Each one is rounded on its own, so the exchanged parts can differ by rounding
      // from an exchanged total. Each call does up to two currency reads.
      _exchanged = new WELVOLIA.Common.MultiPromos.AccountBalance(Amount);
      _exchanged.Redeemable = GetExchange(Amount.Redeemable, FromIsoCode, ToIsoCode, Trx);
      _exchanged.PromoRedeemable = GetExchange(Amount.PromoRedeemable, FromIsoCode, ToIsoCode, Trx);
      _exchanged.PromoNotRedeemable = GetExchange(Amount.PromoNotRedeemable, FromIsoCode, ToIsoCode, Trx);
      _exchanged.Reserved = GetExchange(Amount.Reserved, FromIsoCode, ToIsoCode, Trx);

      return _exchanged;
    } // GetExchange

    // Every currency type (Format.NationalCurrency and Format.GetFormattedDecimals, CommonA/Format.cs)
    public static Boolean GetAllowedCurrencies(Boolean OnlyEnabled, out CurrencyExchange NationalCurrency, out List<CurrencyExchange> AllowedCurrencies)
    {
      // No type filter (null), no refresh, and the three other flags false.
      return GetAllowedCurrencies(OnlyEnabled, null, false, out NationalCurrency, out AllowedCurrencies);
    } // GetAllowedCurrencies

    public static Boolean GetAllowedCurrencies(Boolean OnlyEnabled, List<CurrencyExchangeType> Type, Boolean RefreshParams, out CurrencyExchange NationalCurrency, out List<CurrencyExchange> AllowedCurrencies)
    {
      return GetAllowedCurrencies(OnlyEnabled, Type, RefreshParams, false, false, false, out NationalCurrency, out AllowedCurrencies);
    } // GetAllowedCurrencies

    public static Boolean GetAllowedCurrencies(Boolean OnlyEnabled, List<CurrencyExchangeType> Type, Boolean RefreshParams, Boolean AllowCardBankTypes, Boolean OnlyNational, Boolean AddAllowedChipsTypes, out CurrencyExchange NationalCurrency, out List<CurrencyExchange> AllowedCurrencies)
    {
      // Same transaction pattern as ReadCurrencyExchange: a DB_TRX scoped to this call.
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return GetAllowedCurrencies(OnlyEnabled, Type, RefreshParams, AllowCardBankTypes, OnlyNational, AddAllowedChipsTypes, out NationalCurrency, out AllowedCurrencies, _db_trx.SqlTransaction);
      }
    } // GetAllowedCurrencies

    // The allowed currencies as Bralavia.CommonExtended.CurrencyExchange reads them, as cashier currencies.
    public static Boolean GetAllowedCurrencies(Boolean OnlyEnabled, List<CurrencyExchangeType> Type, Boolean RefreshParams, Boolean AllowCardBankTypes, Boolean OnlyNational, Boolean AddAllowedChipsTypes, out CurrencyExchange NationalCurrency, out List<CurrencyExchange> AllowedCurrencies, SqlTransaction Trx)
    {
      Bralavia.CommonExtended.CurrencyExchange _national;
      List<Bralavia.CommonExtended.CurrencyExchange> _allowed;
      Boolean _ok;

      // All filtering is left to the base class. The base result flag is returned as it is, and
      // the conversion below runs whether it is true or false.
      _ok = Bralavia.CommonExtended.CurrencyExchange.GetAllowedCurrencies(OnlyEnabled, Type, RefreshParams, AllowCardBankTypes, OnlyNational, AddAllowedChipsTypes, out _national, out _allowed, Trx);

      // From maps null to null, so NationalCurrency is null when the base gives none.
      NationalCurrency = From(_national);
      // AllowedCurrencies is never null, only empty when the base list is null.
      AllowedCurrencies = new List<CurrencyExchange>();

      if (_allowed != null)
      {
        foreach (Bralavia.CommonExtended.CurrencyExchange _currency in _allowed)
        {
          // Each base item is copied into a new cashier object. The base objects themselves are
          // not returned.
          AllowedCurrencies.Add(From(_currency));
        }
      }

      return _ok;
    } // GetAllowedCurrencies

    // Cash advance (a bank card or a check paid out in cash) is enabled when an enabled currency of those types
    // stands in the configuration.
    public static Boolean IsCashAdvanceEnabled()
    {
      CurrencyExchange _national;
      List<CurrencyExchange> _allowed;

      // Only enabled currencies, filtered to CARD and CHECK, with AllowCardBankTypes set so those
      // types are allowed through the filter.
      if (!GetAllowedCurrencies(true, new List<CurrencyExchangeType> { CurrencyExchangeType.CARD, CurrencyExchangeType.CHECK }, false, true, false, false, out _national, out _allowed))
      {
        return false;
      }

      // The result is checked for CARD or CHECK again instead of trusting the filter; an empty
      // list gives false.
      foreach (CurrencyExchange _currency in _allowed)
      {
        if (_currency.Type == CurrencyExchangeType.CARD || _currency.Type == CurrencyExchangeType.CHECK)
        {
          return true;
        }
      }

      return false;
    } // IsCashAdvanceEnabled

    // How many currencies the enabled casino chips are in.
    public static Int32 GetNumberOfCurrenciesUsedInChips(Boolean RefreshParams)
    {
      CurrencyExchange _national;
      List<CurrencyExchange> _allowed;
      List<String> _iso_codes;

      _iso_codes = new List<String>();

      // No type filter, with AddAllowedChipsTypes set so chip currency types are in the list; a
      // failed read counts as 0 currencies.
      if (!GetAllowedCurrencies(true, null, RefreshParams, false, false, true, out _national, out _allowed))
      {
        return 0;
      }

      foreach (CurrencyExchange _currency in _allowed)
      {
        // Currencies are counted by distinct code using case-sensitive List.Contains: chips in USD
        // plus two chip types in EUR give 2.
        if (Bralavia.CommonExtended.FeatureChips.IsChipsType(_currency.Type) && !_iso_codes.Contains(_currency.CurrencyCode))
        {
          _iso_codes.Add(_currency.CurrencyCode);
        }
      }

      return _iso_codes.Count;
    } // GetNumberOfCurrenciesUsedInChips

    #endregion

    #region Private Methods

    /// <summary>
    /// A field-by-field copy; any base property not listed here is not carried over to the cashier
    /// object.
    /// </summary>
    private static CurrencyExchange From(Bralavia.CommonExtended.CurrencyExchange Source)
    {
      CurrencyExchange _currency;

      if (Source == null)
      {
        return null;
      }

      _currency = new CurrencyExchange();
      _currency.CurrencyCode = Source.CurrencyCode;
      _currency.Type = Source.Type;
      _currency.SubType = Source.SubType;
      _currency.Description = Source.Description;
      _currency.ChangeRate = Source.ChangeRate;
      _currency.Decimals = Source.Decimals;
      _currency.VariableComission = Source.VariableComission;
      _currency.FixedComission = Source.FixedComission;
      _currency.VariableNR2 = Source.VariableNR2;
      _currency.FixedNR2 = Source.FixedNR2;
      _currency.Status = Source.Status;
      _currency.FormattedDecimals = Source.FormattedDecimals;
      _currency.LanguageResource = Source.LanguageResource;

      return _currency;
    } // From

    #endregion
  } // CurrencyExchange
}
