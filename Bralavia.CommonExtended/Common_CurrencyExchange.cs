/*
 * Builds the list of currencies and payment types a cashier may accept. It reads the accepted ISO
 * codes and the national code from general parameters, then fetches the matching rows from the
 * CURRENCY_EXCHANGE table. GetAllowedCurrencies turns each row into a CurrencyExchange, filling
 * commissions from the row's configuration XML and localized names from its language-resource XML,
 * while GetDescription supplies the display text. The national currency is moved to the front,
 * card rows may be split into credit and debit entries, and GetAllowedChipsTypes can append
 * chip-sale entries derived from the plain currencies. CurrencyIsoType is a separate key of ISO
 * code plus type with value equality and a sort order that puts the national code first.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Data;
using WELVOLIA.Common;
using WELVOLIA.Common.PinPad;

using Bralavia.Enums;
using System.Data.SqlClient;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Utilities;

namespace Bralavia.CommonExtended
{
  public class CurrencyExchange : WELVOLIA.Common.CurrencyExchange
  {
    #region Constants

    /// <summary>
    /// Ordinal positions in the SELECT list built in GetAllowedCurrencies; they must stay in step
    /// with the column order there, e.g. CE_STATUS is the tenth selected column so its index is 9,
    /// and the CE_LANGUAGE_RESOURCES expression is the thirteenth, index 12.
    /// </summary>
    private const Int32 SQL_COLUMN_TYPE = 0;
    private const Int32 SQL_COLUMN_ISO_CODE = 1;
    private const Int32 SQL_COLUMN_DESCRIPTION = 2;
    private const Int32 SQL_COLUMN_CHANGE_RATE = 3;
    private const Int32 SQL_COLUMN_DECIMALS = 4;
    private const Int32 SQL_COLUMN_STATUS = 9;
    private const Int32 SQL_COLUMN_FORMATTED_DECIMALS = 10;
    private const Int32 SQL_COLUMN_CONFIGURATION = 11;
    private const Int32 SQL_COLUMN_LANGUAGE_RESOURCES = 12;

    #endregion

    #region Public Methods

    /// <summary>
    /// Returns a copy of the current instance
    /// </summary>
    public CurrencyExchange Copy()
    {
      // MemberwiseClone gives a shallow copy: value-type fields are duplicated but any
      // reference-type field is shared with the source, so the card split and chip derivations
      // below get their own Type, SubType, code and Description only because they assign those
      // after copying.
      return (CurrencyExchange)this.MemberwiseClone();
    }
    /// <summary>
    /// Gets the current configuration of all allowed currencies defined in Currency_Exchange table
    /// </summary>
    /// <param name="OnlyEnabled">Filter: Only enabled currencies</param>
    /// <param name="Type">Filter: Only defined types</param>
    /// <param name="RefreshParams">If true read the general params from database, else use the cached ones</param>
    /// <param name="AllowCardBankTypes">If true, the allowed currency list is splitted in two types with same iso code: Bank debit. Bank credit</param>
    /// <param name="OnlyNational">Only get national Cash currency from database</param>
    /// <param name="AddAllowedChipsTypes">Add if exists a new chips configuration with chipstype param list</param>
    /// <param name="NationalCurrency">The current national currecny</param>
    /// <param name="AllowedCurrencies">Output: List of allowed currencies</param>
    /// <returns></returns>
    public static Boolean GetAllowedCurrencies(Boolean OnlyEnabled, List<CurrencyExchangeType> Type, Boolean RefreshParams, Boolean AllowCardBankTypes, Boolean OnlyNational, Boolean AddAllowedChipsTypes, out CurrencyExchange NationalCurrency, out List<CurrencyExchange> AllowedCurrencies)
    {
      // Opens its own DB_TRX on the local payment system connection and runs the transactional
      // overload with it; the DB_TRX is disposed as soon as that call returns.
      using (DB_TRX _db_trx = new DB_TRX(LocalPaymentSystem.GetConnectionIdentifier(), null))
      {
        return GetAllowedCurrencies(OnlyEnabled, Type, RefreshParams, AllowCardBankTypes, OnlyNational, AddAllowedChipsTypes, out NationalCurrency, out AllowedCurrencies, _db_trx.SqlTransaction);
      }
    }
    /// <summary>
    /// Gets the current configuration of all allowed currencies defined in Currency_Exchange table
    /// </summary>
    /// <param name="OnlyEnabled">Filter: Only enabled currencies</param>
    /// <param name="Type">Filter: Only defined types</param>
    /// <param name="RefreshParams">If true read the general params from database, else use the cached ones</param>
    /// <param name="AllowCardBankTypes">If true, the allowed currency list is splitted in two types with same iso code: Bank debit. Bank credit</param>
    /// <param name="OnlyNational">Only get national Cash currency from database</param>
    /// <param name="AddAllowedChipsTypes">Add if exists a new chips configuration with chipstype param list</param>
    /// <param name="NationalCurrency">The current national currecny</param>
    /// <param name="AllowedCurrencies">Output: List of allowed currencies</param>
    /// <param name="Trx">The transaction</param>
    /// <returns></returns>
    public static Boolean GetAllowedCurrencies(Boolean OnlyEnabled, List<CurrencyExchangeType> Type, Boolean RefreshParams, Boolean AllowCardBankTypes, Boolean OnlyNational, Boolean AddAllowedChipsTypes, out CurrencyExchange NationalCurrency, out List<CurrencyExchange> AllowedCurrencies, SqlTransaction Trx)
    {
      // Both outputs start null, so an early return for a missing or empty accepted-currency list
      // leaves them null, unlike the exception paths below, which hand back an empty list.
      AllowedCurrencies = null;
      NationalCurrency = null;

      StringBuilder _sql;
      CurrencyExchange _currency_exchange;
      String[] _currencies;
      Int32 _idx_currency;
      String _national_currency;
      String _accepted_currencies;
      String _ce_currency_iso_code;
      String _key_name;
      String _language_resource;
      CurrencyExchangeType _type = 0;
      List<CurrencyExchange> _currencies_list = null;
      String _table_key = string.Empty;
      DataSet _ds_complete_language_resources = new DataSet();

      // Both branches read the same two values, the national ISO code and the semicolon-separated
      // accepted list; only their source differs.
      if (RefreshParams)
      {
        GeneralParamDictionary _gp_dictionary = GeneralParamDictionaryFactory.Create();
        _national_currency = _gp_dictionary.GetString("RegionalOptions", "CurrencyISOCode");
        _accepted_currencies = _gp_dictionary.GetString("RegionalOptions", "CurrenciesAccepted");
      }
      else
      {
        _national_currency = GeneralParam.GetString("RegionalOptions", "CurrencyISOCode");
        _accepted_currencies = GeneralParam.GetString("RegionalOptions", "CurrenciesAccepted");
      }

      // The accepted list is required even when OnlyNational is true, although that mode binds
      // only the national code into the query.
      if (String.IsNullOrEmpty(_accepted_currencies))
      {
        return false;
      }

      // RemoveEmptyEntries drops gaps between separators, so "USD;;EUR;" yields two codes; an
      // entry made only of spaces is kept and is trimmed to an empty parameter later.
      _currencies = _accepted_currencies.Split(new Char[] { ';' }, StringSplitOptions.RemoveEmptyEntries);

      if (_currencies.Length == 0)
      {
        return false;
      }

      try
      {
        using (SqlCommand _sql_cmd = new SqlCommand())
        {
          _sql = new StringBuilder();

          _currencies_list = new List<CurrencyExchange>();

          _sql.AppendLine("SELECT   CE_TYPE                   ");
          _sql.AppendLine("       , CE_CURRENCY_ISO_CODE      ");
          _sql.AppendLine("       , ISNULL(CE_DESCRIPTION,'') AS CE_DESCRIPTION ");
          _sql.AppendLine("       , CE_CHANGE                 ");
          _sql.AppendLine("       , CE_NUM_DECIMALS           ");
          _sql.AppendLine("       , CE_VARIABLE_COMMISSION    ");
          _sql.AppendLine("       , CE_FIXED_COMMISSION       ");
          _sql.AppendLine("       , CE_VARIABLE_NR2           ");
          _sql.AppendLine("       , CE_FIXED_NR2              ");
          _sql.AppendLine("       , CE_STATUS                 ");
          _sql.AppendLine("       , CE_FORMATTED_DECIMALS     ");
          _sql.AppendLine("       , CE_CONFIGURATION          ");
          _sql.AppendLine("       , ISNULL(CE_LANGUAGE_RESOURCES,'')            ");
          _sql.AppendLine("  FROM   CURRENCY_EXCHANGE         ");
          // The IN list is filled with numbered parameters rather than literal codes; each gets
          // its own @pCurrencyN name in step with _idx_currency.
          _sql.AppendLine(" WHERE   CE_CURRENCY_ISO_CODE IN ( ");

          _idx_currency = 0;

          // Only one parameter, @pCurrency0, is bound here, holding the trimmed national code.
          if (OnlyNational)
          {
            _key_name = String.Format("@pCurrency{0}", _idx_currency);
            _sql_cmd.Parameters.Add(_key_name, SqlDbType.NVarChar).Value = _national_currency.Trim();
            _sql.AppendLine(_key_name);
            _idx_currency++;
          }
          else
          {
            // Worked example: accepted "USD;EUR" binds @pCurrency0 = USD and @pCurrency1 = EUR,
            // and the text reads "@pCurrency0" then ", @pCurrency1" on the next line; the comma is
            // written only from the second entry on.
            foreach (String _currency in _currencies)
            {
              _key_name = String.Format("@pCurrency{0}", _idx_currency);
              _sql_cmd.Parameters.Add(_key_name, SqlDbType.NVarChar).Value = _currency.Trim();
              if (_idx_currency > 0)
              {
                _sql.Append(", ");
              }
              _sql.AppendLine(_key_name);

              _idx_currency++;
            }
          }

          _sql.AppendLine(" ) ");

          if (OnlyEnabled)
          {
            _sql.AppendLine(" AND   CE_STATUS = 1 ");
          }

          // The type filter is built from the enum's integer values joined as text; a null list
          // adds no filter, and an empty list leaves _types empty, which adds none either.
          if (Type != null)
          {
            String _types = "";

            foreach (CurrencyExchangeType _t in Type)
            {
              // _types is empty only on the first pass, so _type records the first type in the
              // list; it later decides whether chips go before or after the currencies, and stays
              // 0 when the list is null or empty.
              if (_types == "")
              {
                _type = _t;
              }
              _types += ", " + (Int32)_t;
            }

            // Each value is prefixed with ", ", so for two types with values a and b the text is
            // ", a, b"; trimming the leading comma leaves " a, b" for the IN clause.
            _types = _types.TrimStart(new Char[] { ',' });

            if (!String.IsNullOrEmpty(_types))
            {
              _sql.AppendLine(" AND   CE_TYPE IN (" + _types + ") ");
            }
          }

          // When the credit-line feature is off, credit-line rows are excluded even if the caller
          // asked for that type.
          if (!Misc_Database.IsCreditLineEnabled())
          {
            _sql.AppendLine(" AND   CE_TYPE NOT IN (" + (Int32)(CurrencyExchangeType.CREDIT_LINE) + ") ");
          }

          // Rows come back ordered by CE_CURRENCY_ORDER, then by ISO code, and the list keeps that
          // order except for the national currency, which is inserted at the front below.
          _sql.AppendLine(" ORDER BY CE_CURRENCY_ORDER, CE_CURRENCY_ISO_CODE");

          _sql_cmd.CommandText = _sql.ToString();
          // The command joins the caller's transaction and takes its connection from it, so Trx
          // must be non-null and attached to a connection.
          _sql_cmd.Transaction = Trx;
          _sql_cmd.Connection = Trx.Connection;
          _sql_cmd.CommandType = CommandType.Text;

          using (SqlDataReader _reader = _sql_cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _currency_exchange = new CurrencyExchange();
              _currency_exchange.Type = (CurrencyExchangeType)_reader.GetInt32(SQL_COLUMN_TYPE);
              _currency_exchange.CurrencyCode = _reader.GetString(SQL_COLUMN_ISO_CODE);
              // Column 2 holds the stored description, with NULL already turned into an empty
              // string by the query; GetDescription uses it only when no resource text applies to
              // the type and code.
              _ce_currency_iso_code = _reader.GetString(SQL_COLUMN_DESCRIPTION);
              _currency_exchange.Description = CurrencyExchange.GetDescription(_currency_exchange.Type, _currency_exchange.CurrencyCode, _ce_currency_iso_code);
              // Change rate and decimals stay null when the column is NULL rather than defaulting
              // to zero.
              if (_reader.IsDBNull(SQL_COLUMN_CHANGE_RATE))
              {
                _currency_exchange.ChangeRate = null;
              }
              else
              {
                _currency_exchange.ChangeRate = _reader.GetDecimal(SQL_COLUMN_CHANGE_RATE);
              }
              if (_reader.IsDBNull(SQL_COLUMN_DECIMALS))
              {
                _currency_exchange.Decimals = null;
              }
              else
              {
                _currency_exchange.Decimals = _reader.GetInt32(SQL_COLUMN_DECIMALS);
              }

              // VariableComission is cleared first because it serves as the marker of whether
              // commission data was found for this row.
              _currency_exchange.VariableComission = null;

              // Commissions come from the configuration XML unless the DifferentiateComission
              // parameter is non-zero and the row is a card; in that case the card row gets no
              // commission values here.
              if (GeneralParam.GetInt32("Cashier.PaymentMethod", "DifferentiateComission", 0) == 0 || _currency_exchange.Type != CurrencyExchangeType.CARD)
              {
                if (!_reader.IsDBNull(SQL_COLUMN_CONFIGURATION) && !String.IsNullOrEmpty(_reader.GetString(SQL_COLUMN_CONFIGURATION)))
                {
                  DataSet _ds = CurrencyExchange.CurrencyConfigurationFromXml(_reader.GetString(SQL_COLUMN_CONFIGURATION));
                  // Only the first row of the "data" table is read; the four commission values and
                  // the bank card type and scope are converted from that row.
                  if (_ds.Tables["data"].Rows.Count > 0)
                  {
                    _currency_exchange.VariableComission = Convert.ToDecimal(_ds.Tables["data"].Rows[0]["variable_commission"]);
                    _currency_exchange.FixedComission = Convert.ToDecimal(_ds.Tables["data"].Rows[0]["fixed_commission"]);
                    _currency_exchange.VariableNR2 = Convert.ToDecimal(_ds.Tables["data"].Rows[0]["variable_nr2"]);
                    _currency_exchange.FixedNR2 = Convert.ToDecimal(_ds.Tables["data"].Rows[0]["fixed_nr2"]);
                    _currency_exchange.m_bank_card.card_type = (CARD_TYPE)_ds.Tables["data"].Rows[0]["type"];
                    _currency_exchange.m_bank_card.card_scope = (CARD_SCOPE)_ds.Tables["data"].Rows[0]["scope"];
                  }
                }
              }
              // Reached when there is no configuration, the XML's data table is empty, or a card
              // row was skipped; all commission fields and the bank card settings are reset
              // together so no partial configuration remains.
              if (_currency_exchange.VariableComission == null)
              {
                // If VariableComission is null then the other comissions must be null
                _currency_exchange.FixedComission = null;
                _currency_exchange.VariableNR2 = null;
                _currency_exchange.FixedNR2 = null;
                _currency_exchange.m_bank_card.card_type = default(CARD_TYPE);      // Set a default value if bank config is null
                _currency_exchange.m_bank_card.card_scope = default(CARD_SCOPE);    // Set a default value if bank config is null
              }
              _currency_exchange.Status = _reader.GetBoolean(SQL_COLUMN_STATUS);

              // A NULL formatted-decimals column falls back to the class default rather than to
              // the Decimals value.
              if (_reader.IsDBNull(SQL_COLUMN_FORMATTED_DECIMALS))
              {
                _currency_exchange.FormattedDecimals = CurrencyExchange.DEFAULT_FORMATTED_DECIMALS;
              }
              else
              {
                _currency_exchange.FormattedDecimals = _reader.GetInt32(SQL_COLUMN_FORMATTED_DECIMALS);
              }

              // A fresh DataSet per row keeps tables parsed from an earlier row's resources from
              // being read as this row's.
              _ds_complete_language_resources = new DataSet();

              if (!_reader.IsDBNull(SQL_COLUMN_LANGUAGE_RESOURCES) && !String.IsNullOrEmpty(_reader.GetString(SQL_COLUMN_LANGUAGE_RESOURCES)))
              {
                _language_resource = _reader.GetString(SQL_COLUMN_LANGUAGE_RESOURCES);

                Misc.DataSetFromXml(_ds_complete_language_resources, _language_resource, XmlReadMode.Auto);

                // The table name comes from the current language id padded to two digits, e.g. id
                // 10 gives "NLS10" and id 9 gives "NLS09"; only its first row is read.
                _table_key = "NLS" + Resource.LanguageId.ToString("00");

                if (DataTableExistsInDataSet(_ds_complete_language_resources, _table_key))
                {
                  _currency_exchange.LanguageResource.PluralCurrency     = _ds_complete_language_resources.Tables[_table_key].Rows[0]["PluralCurrency"].ToString();
                  _currency_exchange.LanguageResource.SingularCurrency   = _ds_complete_language_resources.Tables[_table_key].Rows[0]["SingularCurrency"].ToString();
                  _currency_exchange.LanguageResource.PluralCents        = _ds_complete_language_resources.Tables[_table_key].Rows[0]["PluralCents"].ToString();
                  _currency_exchange.LanguageResource.SingularCents      = _ds_complete_language_resources.Tables[_table_key].Rows[0]["SingularCents"].ToString();
                }
                else 
                {
                  Log.Error(" GetAllowedCurrencies: table name with translation doesn't exists " + _table_key);

                  // When the current language has no table, an error is logged and the NLS09 table
                  // is read instead; if that table is absent too, the lookup throws and control
                  // lands in the general catch below.
                  _table_key = "NLS09";
                  _currency_exchange.LanguageResource.PluralCurrency     = _ds_complete_language_resources.Tables[_table_key].Rows[0]["PluralCurrency"].ToString();
                  _currency_exchange.LanguageResource.SingularCurrency   = _ds_complete_language_resources.Tables[_table_key].Rows[0]["SingularCurrency"].ToString();
                  _currency_exchange.LanguageResource.PluralCents        = _ds_complete_language_resources.Tables[_table_key].Rows[0]["PluralCents"].ToString();
                  _currency_exchange.LanguageResource.SingularCents      = _ds_complete_language_resources.Tables[_table_key].Rows[0]["SingularCents"].ToString();
                }
              }

              // The stored ISO code is compared with the untrimmed national code, and only the
              // CURRENCY type counts; if several rows match, each is inserted at index 0 and
              // NationalCurrency ends up as the last one read.
              if (_currency_exchange.CurrencyCode == _national_currency && _currency_exchange.Type == CurrencyExchangeType.CURRENCY)
              {
                //  NATIONAL CURRENCY
                NationalCurrency = _currency_exchange;

                //  Insert first element
                _currencies_list.Insert(0, _currency_exchange);

              }
              else if (_currency_exchange.Type == CurrencyExchangeType.CARD && AllowCardBankTypes && GeneralParam.GetInt32("Cashier.PaymentMethod", "DifferentiateComission", 0) == 0)
              {
                // The single card row is replaced by two copies, credit first and debit second,
                // each with a resource description; the original row itself is not added.
                Int32 _num_types;

                // With differentiate comission isn't necessary to split debit and credit card types
                _num_types = 2; //  Bank credit + Bank debit
                for (Int32 _i = 0; _i < _num_types; _i++)
                {
                  CurrencyExchange _subtype = _currency_exchange.Copy();

                  if (_i == 0)
                  //  Bank credit
                  {
                    _subtype.SubType = CurrencyExchangeSubType.CREDIT;
                    _subtype.Description = Resource.String("STR_FRM_AMOUNT_BANK_CREDIT_CARD");

                  }
                  else
                  //  Bank debit
                  {
                    _subtype.SubType = CurrencyExchangeSubType.DEBIT;
                    _subtype.Description = Resource.String("STR_FRM_AMOUNT_BANK_DEBIT_CARD");
                  }

                  _currencies_list.Add(_subtype);
                }
              }
              else
              {
                //  All other coins
                _currencies_list.Add(_currency_exchange);
              }
            }
          }
        }

        // If no national row was returned, for instance because it was disabled or filtered out by
        // type, a bare CurrencyExchange with only type and code is provided so callers still get a
        // national currency.
        if (NationalCurrency == null)
        {
          NationalCurrency = new CurrencyExchange();
          NationalCurrency.Type = CurrencyExchangeType.CURRENCY;
          NationalCurrency.CurrencyCode = _national_currency;
        }

        // Request a list of chips to be displayed.
        List<CurrencyExchange> _chips_list;

        // The final order depends on the first requested type: normally currencies come first and
        // chip entries after, but when that type is CASINO_CHIP the chip entries come first and
        // the fetched rows follow.
        AllowedCurrencies = new List<CurrencyExchange>();

        if (_type != CurrencyExchangeType.CASINO_CHIP)
        {
          AllowedCurrencies.AddRange(_currencies_list);
        }

        if (AddAllowedChipsTypes)
        {
          // GetAllowedChipsTypes returns null only for a null input, which cannot happen here
          // because _currencies_list was created before the query ran.
          _chips_list = GetAllowedChipsTypes(_currencies_list);
          AllowedCurrencies.AddRange(_chips_list);
        }

        if (_type == CurrencyExchangeType.CASINO_CHIP)
        {
          AllowedCurrencies.AddRange(_currencies_list);
        }

        return true;

      }
      catch (SqlException _sql_ex)
      {
        // On a center database, SQL Server error 208 returns false with an empty list and writes
        // no log; any other SQL error is logged as a warning before the shared false return.
        if (Misc_Database.IsCenter()
            && (_sql_ex.Number == 208))
        {
          AllowedCurrencies = new List<CurrencyExchange>();

          return false;
        }

        Log.Warning(" *** Sql Exception: Number: " + _sql_ex.Number + ". " + _sql_ex.Message.ToString() + " *** Details: \r\n" + _sql_ex.StackTrace + "\r\n");
        AllowedCurrencies = new List<CurrencyExchange>();
      }
      catch (Exception _ex)
      {
        // NationalCurrency is not reset on failure, so it may be null or may hold a row read
        // before the error.
        Log.Exception(_ex);
        AllowedCurrencies = new List<CurrencyExchange>();
      }

      return false;
    } // GetAllowedCurrencies

    /// <summary>
    /// Linear scan with an exact, case-sensitive comparison of each table name.
    /// </summary>
    private static Boolean DataTableExistsInDataSet(DataSet dataSet, String tableName)
    {
      foreach (DataTable dataTable in dataSet.Tables)
      {
        if (dataTable.TableName == tableName)
        {
          return true;
        }
      }
      return false;
    }

    /// <summary>
    /// Picks display text by type: resource strings for known ISO codes and for the card, chip,
    /// coupon and credit-line types, a helper for the open/close loop type, and the passed
    /// Description for anything unmatched.
    /// </summary>
    public static String GetDescription(CurrencyExchangeType Type, String IsoCode, String Description)
    {
      switch (Type)
      {
        case CurrencyExchangeType.CURRENCY:

          switch (IsoCode)
          {
            case "MXN":
              // MXN: Mexican Peso
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_MXN");

            case "USD":
              // USD: US Dollar
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_USD");

            case "PEN":
              // PEN: Peruvian Sol
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_PEN");

            case "EUR":
              // EUR: Euro
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_EUR");

            case "PAB":
              // PAB: Panamajan Balboa
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_PAB");

            case "CRC":
              // CRC: Costa Rica Colon
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_CRC");

            case "BSD":
              // BSD: The Bahamas Dollar
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_BSD");

            case "COP":
              // COP: Colombian Peso
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_COP");

            case "CLP":
              // CLP: Chilean Peso
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_CLP");

            case "DOP":
              // DOP: Dominican Peso
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_DOP");

            case "TTD":
              // TTD: Trinidad and Tobago Dollar
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_TTD");

            case "UYU":
              // UYU: Uruguayan Peso
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_UYU");

            case "NIC": // NIC: Nicaraguan Cordoba
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_NIC");

            case "X01":
              // X01 Casino Chip
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_X01");

            case "NOK": // NOK: Norwegian Krone
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_NOK");

            case "GBP":
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_GBP");

            case "SEK": 
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_SEK");

            case "CHF": 
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_CHF");

            case "JPY": 
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_JPY");

            case "DKK": 
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_DKK");

            case "CAD": 
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_CAD");

            case "PHP": 
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_PHP");

            case "ARS": 
              return Resource.String("STR_CURRENCY_TYPE_0_ISO_ARS");
            
            // Any currency code without its own resource falls back to the description read from
            // the database.
            default:
              return Description;
          }
        case CurrencyExchangeType.CARD:

          return Resource.String("STR_CURRENCY_TYPE_1");

        case CurrencyExchangeType.CASINO_CHIP_SALE:

          return Resource.String("STR_CURRENCY_TYPE_2");

        case CurrencyExchangeType.COUPON:

          return Resource.String("STR_CURRENCY_TYPE_9_REDUCE");

        case CurrencyExchangeType.CASINO_CHIP:

          switch (IsoCode)
          {
            case "X01":

              // "FICHAS X01" taken from a system parameter
              return Resource.String("STR_CURRENCY_TYPE_3_ISO_X01");

            case "X02":

              // "FICHAS X02" taken from a system parameter
              return Resource.String("STR_CURRENCY_TYPE_3_ISO_X02");

            default:

              return Description;
          }

        case CurrencyExchangeType.OPEN_CLOSE_LOOP:
          return Misc.OpenCloseLoopName();

        case CurrencyExchangeType.CREDIT_LINE:
          return Resource.String("STR_CURRENCY_TYPE_3");

        case CurrencyExchangeType.CHIPS_SALE:
        case CurrencyExchangeType.CHIPS_SALE_NON_REDEEMABLE:
        // For the three chip-sale types, the configured redeemable or non-redeemable label (with
        // resource defaults) is wrapped in parentheses inside the chip type description, so a
        // description containing label L shows (L); the redeemable label is tried first, and
        // Replace wraps every occurrence of it.
        case CurrencyExchangeType.CHIPS_SALE_COLOR:
          // Return description of chips type.
          String _redeemable_label = GeneralParam.GetString("FeatureChips", "ValueType.Name", Resource.String("STR_CURRENCY_TYPE_3_ISO_X01"));
          String _non_redeemable_label = GeneralParam.GetString("FeatureChips", "NonRedeemableType.Name", Resource.String("STR_CURRENCY_TYPE_1002_NON_REDEEMABLE"));

          string _ChipTypeDescription = FeatureChips.GetChipTypeDescription(Type, IsoCode);
          if (_ChipTypeDescription.Contains(_redeemable_label))
          { _ChipTypeDescription = _ChipTypeDescription.Replace(_redeemable_label, "(" + _redeemable_label + ")"); }
          else if (_ChipTypeDescription.Contains(_non_redeemable_label))
          { _ChipTypeDescription = _ChipTypeDescription.Replace(_non_redeemable_label, "(" + _non_redeemable_label + ")"); }

          return _ChipTypeDescription;
        default:

          return Description;
      }
    } // GetDescription


    // PURPOSE: Get chips allowed currencies
    //
    //  PARAMS:
    //      - INPUT:
    //            - AllowedCurrencies
    //
    //      - OUTPUT : List of ChipsTypes  
    //
    // RETURNS:
    //
    //   NOTES:
    private static List<CurrencyExchange> GetAllowedChipsTypes(List<CurrencyExchange> AllowedCurrencies)
    {
      List<CurrencyExchange> _allowed_currencies_chips_types;
      CurrencyExchange _chips_type;

      _allowed_currencies_chips_types = new List<CurrencyExchange>();

      if (AllowedCurrencies == null)
      {

        return null;
      }

      // With the chips feature disabled the result is an empty list; otherwise each CURRENCY entry
      // yields up to three copies, one per enabled chip kind, and entries of every other type
      // yield nothing.
      if (FeatureChips.IsFeatureChipsEnabled)
      {

        foreach (CurrencyExchange _ce in AllowedCurrencies)
        {

          if (_ce.Type == CurrencyExchangeType.CURRENCY)
          {
            if (Misc_Database.IsChipsValueTypeEnabled())
            {
              _chips_type = _ce.Copy();
              _chips_type.Type = CurrencyExchangeType.CHIPS_SALE;
              _chips_type.Description = FeatureChips.GetChipTypeDescription(_chips_type.Type, _chips_type.m_currency_code);
              _allowed_currencies_chips_types.Add(_chips_type);
            }
            if (Misc_Database.IsChipsNonRedeemableTypeEnabled())
            {
              _chips_type = _ce.Copy();
              _chips_type.Type = CurrencyExchangeType.CHIPS_SALE_NON_REDEEMABLE;
              _chips_type.Description = FeatureChips.GetChipTypeDescription(_chips_type.Type, _chips_type.m_currency_code);
              _allowed_currencies_chips_types.Add(_chips_type);
            }
            // Color chips are added only for the national currency and are recoded to "X02", so
            // each national-currency entry yields at most one such entry.
            if (Misc_Database.IsChipsColorTypeEnabled() && _ce.m_currency_code == CurrencyExchange.GetNationalCurrency())
            {
              // Add chips by color as foreign types
              _chips_type = _ce.Copy();
              _chips_type.Type = CurrencyExchangeType.CHIPS_SALE_COLOR;
              _chips_type.m_currency_code = "X02";
              _chips_type.Description = FeatureChips.GetChipTypeDescription(_chips_type.Type, _chips_type.m_currency_code);
              _allowed_currencies_chips_types.Add(_chips_type);
            }
          }
        }
      }

      return _allowed_currencies_chips_types;
    }

    // PURPOSE: Gets the national currency from the enabled allowed currencies
    //
    //  PARAMS:
    //      - INPUT:
    //      - OUTPUT:
    //
    // RETURNS:
    //      - CurrencyExchange: The national currency
    //
    public static CurrencyExchange GetCurrencyExchange()
    {
      CurrencyExchange _national_currency = null;
      List<CurrencyExchange> _allowed_currencies = null;

      // Asks for enabled rows, no type filter, cached parameters, no card split, all accepted
      // codes and chip entries, then returns only the national currency; it is null when the
      // accepted list is empty and may be null after an exception.
      CurrencyExchange.GetAllowedCurrencies(true, null, false, false, false, true, out _national_currency, out _allowed_currencies);

      return _national_currency;

    }  // GetCurrencyExchange

    #endregion
  }

  #region CurrencyIsoType

  /// <summary>
  /// Serializable key pairing an ISO code with a CurrencyExchangeType, with equality over both
  /// fields.
  /// </summary>
  [Serializable]
  public class CurrencyIsoType
  {

    public String IsoCode;
    public CurrencyExchangeType Type;


    public CurrencyIsoType()
    {
    }

    public CurrencyIsoType(String IsoCode, CurrencyExchangeType Type)
    {
      this.IsoCode = IsoCode;
      this.Type = Type;
    } // CurrencyIsoType

    /// <summary>
    /// A null code hashes to 0 whatever the type; otherwise the code and type hashes are XORed, so
    /// instances that Equals treats as equal get equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
      if (IsoCode == null)
      {
        return 0;
      }

      return IsoCode.GetHashCode() ^ Type.GetHashCode();
    }

    /// <summary>
    /// Two instances are equal when both the code, compared with ==, and the type match.
    /// </summary>
    public override bool Equals(object obj)
    {
      return ((this.IsoCode == ((CurrencyIsoType)obj).IsoCode) && (this.Type == ((CurrencyIsoType)obj).Type));
    }

    /// <summary>
    /// A CURRENCY entry counts as national when its code equals the given one or when its code is
    /// null or empty.
    /// </summary>
    public bool IsNationalCurrency(String NationalCurrency)
    {
      return this.Type.Equals(CurrencyExchangeType.CURRENCY) &&
           (String.IsNullOrEmpty(IsoCode) || this.IsoCode.Equals(NationalCurrency));
    }

    public bool IsCasinoChip
    {
      get
      {
        // Any entry with code "X02" counts as a chip whatever its type; a null code does not
        // match it, and the type checks still apply.
        return this.IsoCode == "X02"
                || this.Type.Equals(CurrencyExchangeType.CASINO_CHIP)
                || this.Type.Equals(CurrencyExchangeType.CHIPS_SALE)
                || this.Type.Equals(CurrencyExchangeType.CHIPS_SALE_NON_REDEEMABLE)
                || this.Type.Equals(CurrencyExchangeType.CHIPS_SALE_COLOR);
      }
    }

    /// <summary>
    /// Comparer used to sort the currencies.
    /// First National Currency, and the rest alphabetically
    /// </summary>
    public class SortComparer : IComparer<CurrencyIsoType>
    {
      /// <summary>
      /// Sort criteria: first national currency
      /// </summary>
      /// <param name="x">CurrencyIsotype</param>
      /// <param name="y">CurrencyIsotype</param>
      /// <returns></returns>
      public int Compare(CurrencyIsoType x, CurrencyIsoType y)
      {
        int _result;
        string _national_iso_code;

        // The national code is fetched again on every comparison.
        _national_iso_code = CurrencyExchange.GetNationalCurrency();

        //Sort by Iso Code, then by Type
        _result = x.IsoCode.CompareTo(y.IsoCode);
        // Equal codes are ordered by type before the national check, so two MXN entries compare by
        // type even when MXN is national.
        if (_result == 0)
        {
          return x.Type.CompareTo(y.Type);
        }

        // Example with national MXN: (MXN, x) against (USD, y) returns -1 and the reverse returns
        // 1, putting MXN first; two non-national codes keep CompareTo order, e.g. EUR before USD.
        if (x.IsoCode == _national_iso_code)
        {
          return -1;
        }

        if (y.IsoCode == _national_iso_code)
        {
          return 1;
        }

        return _result;
      }
    }
  }
  #endregion CurrencyIsoType

}
