/*
 * Builds, fills and stores the HTML of a cashier voucher on top of the common voucher class. A
 * constructor fixes the voucher type and operation code, then InitializeVoucher loads the print
 * parameters for that operation. Outside preview, it also reserves the voucher row through
 * VoucherPrintInit and receives the header and footer. LoadVoucher reads the HTML template from
 * resources and inserts hidden placeholders. LoadVoucherGeneralData then supplies header, date,
 * cashier info, exchange table and footer, so it must run after LoadVoucher and after the header
 * and footer are loaded. Column values collect in m_dictionary through SetValue, and Save fills in
 * the operation id and final HTML before VoucherSaveDictionary writes them as one UPDATE keyed by
 * VoucherId through SqlTrx.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Data;
using System.Windows.Forms;
using System.Data.SqlClient;
using System.Xml.XPath;
using Microsoft.Win32;
using System.Drawing.Printing;
using System.Web;
using System.Text;

using WELVOLIA.Common;
using Bralavia.Vouchers.Application.Common.Enums.VoucherBusinessLogic;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Enums;

namespace WELVOLIA.CommonA
{
  public class Voucher : WELVOLIA.Common.Voucher
  {
    #region Class Attributes

    /// <summary>
    /// Column-to-value map for this voucher's CASHIER_VOUCHERS row. VoucherSaveDictionary uses each
    /// key verbatim as a column name, so every key must be a real column. A repeated key keeps only
    /// its last value.
    /// </summary>
    Dictionary<String, Object> m_dictionary = new Dictionary<String, Object>();

    #endregion // Class Attributes

    // Voucher modes (general param Cashier.Voucher.Mode) that VoucherBuilder compares by name. The known numbers
    // (Misc: 3 Jalvofen, 8 TV, 16 Melnolor new series; 0 the default) don't name these two, so they follow them.
    public enum VoucherModeId
    {
      RETENTION = 17,
      INDUSTRIAL = 18,
    }

    #region Constructors & Destructors

    /// <summary>
    /// Create an instance of Voucher class (DATABASE METHODS)
    /// </summary>
    public Voucher()
    {
    }

    /// <summary>
    /// Create an instance of Voucher class (DATABASE METHODS)
    /// </summary>
    /// <param name="OperationId"></param>
    public Voucher(Int64 OperationId, PrintMode Mode, SqlTransaction SQLTransaction)
    {
      // The operation code is not set here, so InitializeVoucher looks it up from OperationId when
      // the code is still NOT_SET and the id is positive.
      InitializeVoucher(OperationId, Mode, SQLTransaction);
    }

    /// <summary>
    /// Create an instance of Voucher class (DATABASE METHODS)
    /// </summary>
    public Voucher(PrintMode Mode, SqlTransaction SQLTransaction)
    {
      // Operation id 0 skips the lookup, so the voucher parameters come from whatever
      // OperationCode already holds.
      InitializeVoucher(0, Mode, SQLTransaction);
    }

    /// <summary>
    /// Create an instance of Voucher class (DATABASE METHODS)
    /// </summary>
    /// <param name="OperationId"></param>
    public Voucher(Int64 OperationId, PrintMode Mode, CashierVoucherType Type, SqlTransaction SQLTransaction)
    {
      // VoucherType must be set before InitializeVoucher, because both the preview call and
      // VoucherPrintInit read it.
      VoucherType = Type;

      // The type is stored as its integer value so it reaches the CV_TYPE column on save.
      SetValue("CV_TYPE", (Int32)VoucherType);

      InitializeVoucher(OperationId, Mode, SQLTransaction);
    }

    /// <summary>
    /// Create an instance of Voucher class (DATABASE METHODS)
    /// </summary>
    public Voucher(PrintMode Mode, CashierVoucherType Type, SqlTransaction SQLTransaction)
    {
      VoucherType = Type;

      SetValue("CV_TYPE", (Int32)VoucherType);

      InitializeVoucher(0, Mode, SQLTransaction);
    }

    /// <summary>
    /// Create an instance of Voucher class (DATABASE METHODS)
    /// </summary>
    /// <param name="OperationId"></param>
    public Voucher(Int64 OperationId, PrintMode Mode, OperationCode OperationCode, SqlTransaction SQLTransaction)
    {
      // Setting the code before InitializeVoucher makes it skip the lookup by OperationId, so this
      // code wins over the one recorded for the operation.
      this.OperationCode = OperationCode;

      InitializeVoucher(OperationId, Mode, SQLTransaction);
    }

    /// <summary>
    /// Create an instance of Voucher class (DATABASE METHODS)
    /// </summary>
    public Voucher(PrintMode Mode, OperationCode OperationCode, SqlTransaction SQLTransaction)
    {
      this.OperationCode = OperationCode;

      InitializeVoucher(0, Mode, SQLTransaction);
    }

    /// <summary>
    /// Create an instance of Voucher class (DATABASE METHODS)
    /// </summary>
    /// <param name="OperationId"></param>
    public Voucher(Int64 OperationId, PrintMode Mode, CashierVoucherType Type, OperationCode OperationCode, SqlTransaction SQLTransaction)
    {
      // Combines both forms: the type is recorded for CV_TYPE, and the explicit code prevents the
      // lookup by operation id.
      VoucherType = Type;

      SetValue("CV_TYPE", (Int32)VoucherType);

      this.OperationCode = OperationCode;

      InitializeVoucher(OperationId, Mode, SQLTransaction);
    }

    /// <summary>
    /// Create an instance of Voucher class (DATABASE METHODS)
    /// </summary>
    public Voucher(PrintMode Mode, CashierVoucherType Type, OperationCode OperationCode, SqlTransaction SQLTransaction)
    {
      VoucherType = Type;

      SetValue("CV_TYPE", (Int32)VoucherType);

      this.OperationCode = OperationCode;

      InitializeVoucher(0, Mode, SQLTransaction);
    }

    /// <summary>
    /// Initialize the voucher instance
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="Mode"></param>
    private void InitializeVoucher(Int64 OperationId, PrintMode Mode, SqlTransaction SQLTransaction)
    {
      // Every per-voucher field is reset before any early return. A voucher that is not generated
      // therefore still ends with VoucherId 0, empty HTML, header and footer, and no sequence.
      VoucherId = 0;

      VoucherHTML = "";
      VoucherFileName = "";

      VoucherHeader = "";
      VoucherFooter = "";

      VoucherDateTime = DateTime.MinValue;

      VoucherSequenceId = SequenceId.NotAssigned;

      PrintMode = Mode;

      SqlTrx = SQLTransaction;

      // The code is looked up only when none was given and a real operation id exists. Otherwise
      // the parameters below are those registered for the current code, including NOT_SET.
      if (OperationCode == OperationCode.NOT_SET)
      {
        if (OperationId > 0)
        {
          GetOperationCodeByOperationId(OperationId, SQLTransaction);
        }
      }

      // These parameters decide the number of copies, whether a voucher row is generated and
      // whether it is printed. Save may reload them once the operation code is known.
      m_voucher_params = OperationVoucherParams.OperationVoucherDictionary.GetParameters(OperationCode);

      // Copies
      NumPendingCopies = m_voucher_params.PrintCopy;

      // A missing or non-numeric Cashier.Voucher Mode falls back to 0. For example, "1" yields 1,
      // which selects the compact layout in VoucherCashierInfo.
      if (!Int32.TryParse(GeneralParam.Value("Cashier.Voucher", "Mode"), out VoucherMode))
      {
        VoucherMode = 0;
      }

      // The mode is recorded for CV_MODE even when no voucher row is generated.
      SetValue("CV_MODE", VoucherMode);

      // Preview only reads the header, footer and print flag for the type. It never reserves a
      // voucher row, so VoucherId stays 0 and previews show operation id 0.
      if (Mode == PrintMode.Preview)
      {
        VoucherBusinessLogic.GetVoucherInformation(SQLTransaction, VoucherType, out VoucherHeader, out VoucherFooter, out PrintVoucher);
      }
      else
      {
        // With Generate off, no row is reserved and the header and footer stay empty. PrintVoucher
        // is left as it was.
        if (!m_voucher_params.Generate)
        {
          VoucherId = 0;
          return;
        }

        // Reserves the voucher row for the current session, user and terminal and returns its id.
        // VoucherSaveDictionary later updates exactly that row.
        VoucherId = VoucherBusinessLogic.VoucherPrintInit(CommonCashierInformation.SessionId,
                                                          CommonCashierInformation.UserId,
                                                          CommonCashierInformation.UserName,
                                                          (Int32)CommonCashierInformation.TerminalId,
                                                          CommonCashierInformation.TerminalName,
                                                          SQLTransaction,
                                                          VoucherType,
                                                          OperationCode, 
                                                          out VoucherHeader,
                                                          out VoucherFooter,
                                                          out PrintVoucher);

         // The voucher prints only when both the business logic and the operation parameters allow
         // it.
         PrintVoucher = PrintVoucher && m_voucher_params.Print;
      }
    } // InitializeVoucher

    /// <summary>
    /// GetOperationCodeByOperationId
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="SQLTransaction"></param>
    void GetOperationCodeByOperationId(Int64 OperationId, SqlTransaction SQLTransaction)
    {
      // Reads the operation's stored code into OperationCode.
      Operations.DB_GetOperationCode(OperationId, out OperationCode, SQLTransaction);

      // Any code from CAGE_VOUCHERS_AUDIT through CAGE_MAX_VALUE inclusive collapses to
      // CAGE_VOUCHERS_AUDIT, so all those cage operations share one parameter entry.
      if ((int)OperationCode >= (int)OperationCode.CAGE_VOUCHERS_AUDIT && (int)OperationCode <= (int)OperationCode.CAGE_MAX_VALUE)
      {
        OperationCode = OperationCode.CAGE_VOUCHERS_AUDIT;
      }
    }

    /// <summary>
    /// Gets name of the venues, external id and venue types.
    /// </summary>
    /// <param name="TerminalId"></param>
    /// <returns></returns>
    static string GetVenueVoucherInformation(Int32 TerminalId)
    {
      // Builds one venue line for a cashier terminal by walking venue, area, bank and cashier
      // terminal. Only the first row is used. No rows or any error gives the empty string; errors
      // are logged, not thrown.
      DataTable _venues;
      string _venue = string.Empty;
      try
      {
        _venues = new DataTable();

        StringBuilder _sql = new StringBuilder();
        _sql.AppendLine("SELECT VET_VENUES_TYPES_ID, VE_EXTERNAL_VENUE_ID, VE_SHORTNAME            ");  
        _sql.AppendLine("FROM VENUES                                                               ");  
        _sql.AppendLine("INNER JOIN AREAS ON VE_VENUE_ID = AR_VENUE_ID                             ");  
        _sql.AppendLine("INNER JOIN BANKS ON BK_AREA_ID = AR_AREA_ID                               ");  
        _sql.AppendLine("INNER JOIN CASHIER_TERMINALS ON CT_BANK_ID = BK_BANK_ID                   ");  
        _sql.AppendLine("INNER JOIN VENUE_TYPES ON VET_VENUES_TYPES_ID = VE_VENUE_TYPE_ID          ");  
        _sql.AppendLine("WHERE CT_CASHIER_ID = @pTerminalId                                        ");  

        // Uses its own DB_TRX rather than the voucher's SqlTrx, which is why the method can be
        // static.
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _sql_cmd = new SqlCommand(_sql.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _sql_cmd.Parameters.Add("@pTerminalId", SqlDbType.BigInt).Value = TerminalId;
            using (SqlDataAdapter _adapter = new SqlDataAdapter(_sql_cmd))
            {
              _adapter.Fill(_venues);
            }
          }

          if (_venues.Rows.Count > 0)
          {
            // The venue type picks a prefix. For example, type 2 with external id V01 and short
            // name North gives the STR_GAMING_HALL text, ": V01 - North". Any other type gives
            // just "V01 - North".
            switch((int)_venues.Rows[0]["VET_VENUES_TYPES_ID"])
            {
              case 2:
                _venue = Resource.String("STR_GAMING_HALL") + ": ";
                break;
              case 4:
                _venue = Resource.String("STR_WAREHOUSE") + ": ";
                break;
              case 5:
                _venue = Resource.String("STR_CEMENTERY") + ": ";
                break;
              default:
                _venue = string.Empty;
                break;
            }
            
            // The external id and short name are appended for every venue type, including those
            // without a prefix.
            _venue = _venue + _venues.Rows[0]["VE_EXTERNAL_VENUE_ID"].ToString() + " - " + _venues.Rows[0]["VE_SHORTNAME"].ToString();
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Message("GetVenueVoucherInformation. Error getting the venue information to add at the voucher. " + _ex.ToString());
      }

      return _venue;
    }

    /// <summary>
    /// Returns the cashier voucher info
    /// </summary>
    /// <param name="ShowTerminalName"></param>
    string[] VoucherCashierInfo(Boolean ShowTerminalName = false)
    {
      // Returns a fixed 20-slot array; _idx is the next free slot and unused slots stay null.
      // First a series label and folio visibility are chosen from VoucherSequenceId, and then the
      // lines are laid out by VoucherMode. Lines for an authorizing user are added in both
      // layouts.
      String[] _voucher_cashier_info;
      Int32 _idx;
      String _label_serie;
      Int64 _cashier_seq_id = 0;
      Boolean _show_sequence = false;

      _idx = 0;
      _voucher_cashier_info = new String[20];
      _label_serie = "";

      // Without an assigned sequence, no folio number is read and the label stays empty.
      if (VoucherSequenceId != SequenceId.NotAssigned)
      {
        switch (VoucherSequenceId)
        {
          case SequenceId.VoucherCashier:
            _label_serie = GeneralParam.Value("Cashier.Voucher.Mode.01", "Series.A");
            _show_sequence = GeneralParam.GetBoolean("Cashier.Voucher", "Voucher.A.ShowSequence", false);
            break;

          case SequenceId.VoucherStacker:
          case SequenceId.VoucherHandpay:
            _label_serie = GeneralParam.Value("Cashier.Voucher.Mode.01", "Series.B");
            _show_sequence = GeneralParam.GetBoolean("Cashier.Voucher", "Voucher.B.ShowSequence", false);
            break;

          case SequenceId.DepositCenter:
            _show_sequence = true;
            break;

          case SequenceId.TaxCustody:
            _label_serie = GeneralParam.Value("Cashier.TaxCustody", "Series");
            _show_sequence = GeneralParam.GetBoolean("Cashier.TaxCustody", "Voucher.ShowSequence", false);
            break;
          // The numeration series labels combine the Mode.02 branch with a per-series code through
          // GetLabelSerie, and they always show the folio.
          case SequenceId.DepositCenterNumeration:
            _label_serie = GetLabelSerie("Series.DC");
            _show_sequence = true;
            break;
          case SequenceId.ServiceChargeNumeration:
            _label_serie = GetLabelSerie("Series.SC");
            _show_sequence = true;
            break;
          case SequenceId.StockControlNumeration:
            _label_serie = GetLabelSerie("Series.PP");
            _show_sequence = true;
            break;
          case SequenceId.AntiLaunderingNumeration:
            _label_serie = GetLabelSerie("Series.AU");
            _show_sequence = true;
            break;
          case SequenceId.DealingSaleNumeration:
            _label_serie = GetLabelSerie("Series.DD");
            _show_sequence = true;
            break;
          case SequenceId.PromotionCreditNumeration:
            _label_serie = GetLabelSerie("Series.PR");
            _show_sequence = true;
            break;
          case SequenceId.FootCashNumeration:
            _label_serie = GetLabelSerie("Series.PS");
            _show_sequence = true;
            break;

          case SequenceId.BankCardUsage:
            _label_serie = GetLabelSerie("Series.BUF");
            _show_sequence = true;
            break;

          default:
            // Sequence ids that fall numerically inside the cage operation code range show the
            // folio without any series label.
            if ((int)VoucherSequenceId >= (int)OperationCode.CAGE_VOUCHERS_AUDIT && (int)VoucherSequenceId <= (int)OperationCode.CAGE_MAX_VALUE)
            {
              _label_serie = "";
              _show_sequence = true;
            }
            break;
        }

        // The sequence value is read, stored as CV_SEQUENCE and kept in VoucherSeqNumber only when
        // really printing a generated voucher with folio display on. Otherwise the folio prints as
        // twelve zeros.
        if (PrintMode == PrintMode.Print & _show_sequence && m_voucher_params.Generate)
        {
          Sequences.GetValue(SqlTrx, VoucherSequenceId, out _cashier_seq_id);

          SetValue("CV_SEQUENCE", _cashier_seq_id);

          VoucherSeqNumber = _cashier_seq_id;
        }
      }

      // Mode 1 always shows the folio line, even with no assigned sequence, in which case it reads
      // 000000000000 with no series.
      if (VoucherMode == 1)
      {
        _show_sequence = true;

        //Venues
        if (Misc.IsVenueEnabled())
        {
          string _venue = GetVenueVoucherInformation((Int32)CommonCashierInformation.TerminalId);

          _voucher_cashier_info[_idx++] = _venue;
        }

        _voucher_cashier_info[_idx++] = Resource.String("STR_VOUCHER_CASHIER_ID") + " " + Computer.Alias(CommonCashierInformation.TerminalName) + " - " + CommonCashierInformation.UserName;

        // VoucherDateTime is set by LoadVoucherGeneralData just before this method runs; called on
        // its own, it would still be DateTime.MinValue.
        _voucher_cashier_info[_idx++] = GeneralParam.Value("Cashier.Voucher.Mode.01", "Branch") + " " + VoucherDateTime.ToString();

        if (GeneralParam.GetBoolean("Cashier.Voucher", "ShowOperationId", false))
        {
          if (PrintMode == PrintMode.Preview)
          {
            _voucher_cashier_info[_idx++] = Resource.String("STR_FRM_VOUCHERS_REPRINT_014") + ": " + "0";
          }
          else
          {
            // This placeholder is replaced by Save with the operation id text. Previews show 0
            // directly because they are never saved with an id.
            _voucher_cashier_info[_idx++] = "@VOUCHER_OPERATION_ID";
          }
        }

        if (GeneralParam.GetBoolean("Cashier.Voucher", "ShowVoucherId", true))
        {
          _voucher_cashier_info[_idx++] = Resource.String("STR_VOUCHER_VOUCHER_ID") + ": " + VoucherId.ToString();
        }

        if (_show_sequence)
        {
          // The folio is zero-padded to twelve digits. For example, sequence 42 prints as
          // 000000000042, followed by the series label when one exists.
          _voucher_cashier_info[_idx] = Resource.String("STR_VOUCHER_FOLIO_ID") + ": " + _cashier_seq_id.ToString("000000000000");

          if (_label_serie != "")
          {
            _voucher_cashier_info[_idx] = _voucher_cashier_info[_idx] + " " + Resource.String("STR_VOUCHER_SERIES_ID") + ": " + _label_serie;
          }

          _idx++;
        }
      }
      else
      {
        // A non-zero mobile bank id adds the mobile bank user lines before the cashier user.
        if (CommonCashierInformation.MobileBankId != 0)
        {
          string _mbUserName = CommonCashierInformation.MobileBankId.ToString();
          MobileBankUserType _mbUserType;

          // When the mobile bank is linked to a device, the user is looked up by MobileBankId. If
          // none is found, the two labels are printed with empty values.
          if (MobileBankConfig.IsMobileBankLinkedToADevice)
          {
            _mbUserType = MobileBankUserType.GenericForMovileBankSite;
          }
          else
          {
            _mbUserType = MobileBankUserType.GenericByVoucher;
          }

          if (_mbUserType == MobileBankUserType.GenericForMovileBankSite)
          {
            UserLogin.UserInfo _user_info = new UserLogin.UserInfo();
            if (UserLogin.GetUserIfExistInDbByMobileBankId(CommonCashierInformation.MobileBankId, _user_info))
            {
              _voucher_cashier_info[_idx++] = Resource.String("STR_SESSION_USER") + ": " + _user_info.user_name; ;
              _voucher_cashier_info[_idx++] = Resource.String("STR_FRM_CHANGE_PIN_HOLDER") + ": " + _user_info.full_name; ;
            }
            else
            {
              _voucher_cashier_info[_idx++] = Resource.String("STR_SESSION_USER") + ":";
              _voucher_cashier_info[_idx++] = Resource.String("STR_FRM_CHANGE_PIN_HOLDER") + ":";

            }
          }
          else
          {
            if (!string.IsNullOrEmpty(CommonCashierInformation.MobileBankUserName))
            {
              // The user name is cut to at most 20 characters. For example, id 7 with a
              // 25-character name gives "7 - " plus its first 20 characters.
              _mbUserName = _mbUserName + " - " + CommonCashierInformation.MobileBankUserName.Substring(0, Math.Min(20, CommonCashierInformation.MobileBankUserName.Length));
            }
            _voucher_cashier_info[_idx++] = Resource.String("STR_VOUCHER_GENERAL_NAME_MB") + ": " + _mbUserName;
          }
        }

        _voucher_cashier_info[_idx++] = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + CommonCashierInformation.UserName;

        //Venues
        if (Misc.IsVenueEnabled())
        {
          string _venue = GetVenueVoucherInformation((Int32)CommonCashierInformation.TerminalId);

          _voucher_cashier_info[_idx++] = _venue;
        }

        // The terminal name goes through Computer.Alias, the same as in the mode 1 layout.
        _voucher_cashier_info[_idx++] = Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + Computer.Alias(CommonCashierInformation.TerminalName);

        #region Operation & Voucher Id

        if (GeneralParam.GetBoolean("Cashier.Voucher", "ShowOperationId", false))
        {
          // For the ExternalCashier sequence, operation id, voucher id and folio lines appear only
          // when Reception.ShowExtraFields is on. All other sequences follow the usual flags.
          if (VoucherSequenceId != SequenceId.ExternalCashier
            || (VoucherSequenceId == SequenceId.ExternalCashier && GeneralParam.GetBoolean("Cashier.Voucher", "Reception.ShowExtraFields", false)))
          {
            if (PrintMode == PrintMode.Preview)
            {
              _voucher_cashier_info[_idx++] = Resource.String("STR_FRM_VOUCHERS_REPRINT_014") + ": " + "0";
            }
            else
            {
              _voucher_cashier_info[_idx++] = "@VOUCHER_OPERATION_ID";
            }
          }
        }

        if (GeneralParam.GetBoolean("Cashier.Voucher", "ShowVoucherId", true))
        {
          if (VoucherSequenceId != SequenceId.ExternalCashier
              || (VoucherSequenceId == SequenceId.ExternalCashier && GeneralParam.GetBoolean("Cashier.Voucher", "Reception.ShowExtraFields", false)))
          {
            _voucher_cashier_info[_idx++] = Resource.String("STR_VOUCHER_VOUCHER_ID") + ": " + VoucherId.ToString();
          }
        }

        #endregion

        if (_show_sequence)
        {
          if (VoucherSequenceId != SequenceId.ExternalCashier
            || (VoucherSequenceId == SequenceId.ExternalCashier && GeneralParam.GetBoolean("Cashier.Voucher", "Reception.ShowExtraFields", false)))
          {
            _voucher_cashier_info[_idx] = Resource.String("STR_VOUCHER_FOLIO_ID") + ": " + _cashier_seq_id.ToString("000000000000");

            if (_label_serie != "")
            {
              _voucher_cashier_info[_idx] = _voucher_cashier_info[_idx] + " " + Resource.String("STR_VOUCHER_SERIES_ID") + ": " + _label_serie;
            }

            _idx++;
            // A positive CancelledSequenceId adds a reference folio line with the same
            // twelve-digit padding and series label as the main folio.
            if (CancelledSequenceId > 0)
            {
              _voucher_cashier_info[_idx] = Resource.String("STR_VOUCHER_FOLIO_ID_REF") + ": " + CancelledSequenceId.ToString("000000000000");
              if (_label_serie != "")
              {
                _voucher_cashier_info[_idx] = _voucher_cashier_info[_idx] + " " + Resource.String("STR_VOUCHER_SERIES_ID") + ": " + _label_serie;
              }

              _idx++;
            }
          }
        }

        // The EGM terminal line is added only when ShowTerminalName is set and the payment ticket
        // mode is not print-only-voucher. The extra _idx++ leaves one null slot before it, and the
        // placeholder is filled by SetTerminalName.
        if (PaymentTicket.GetPaymentTicketMode() != PaymentTicket.PaymentTicketMode.PrintOnlyVoucher )
        {
          if (ShowTerminalName)
          {
            _idx++;
            _voucher_cashier_info[_idx++] = Resource.String("STR_FRM_GAMING_HALL_LASTREFILL_DATAGRID_TERMINAL") + ": " + "@VOUCHER_EGM_NAME";
          }
        }
      }

      // Authorized-by lines appear only when a different, non-zero user authorized the operation.
      if (CommonCashierInformation.UserId != CommonCashierInformation.AuthorizedByUserId
        && CommonCashierInformation.AuthorizedByUserId != 0)
      {
        _voucher_cashier_info[_idx++] = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ": " + CommonCashierInformation.AuthorizedByUserName;

        if (GeneralParam.GetInt32("Cashier.Voucher", "AuthorizedBySignature") > 0)
        {
          _voucher_cashier_info[_idx++] = Resource.String("STR_VOUCHER_AUTHORIZED_BY_SIGNATURE") + ": ";

          // Line breaks are appended to the signature line itself (slot _idx - 1), one per count
          // read from AuthorizedBySignature with the extra arguments 0, 0, 10.
          for (int _idx15 = 0; _idx15 < GeneralParam.GetInt32("Cashier.Voucher", "AuthorizedBySignature", 0, 0, 10); _idx15++)
          {
            _voucher_cashier_info[_idx - 1] = _voucher_cashier_info[_idx - 1] + System.Environment.NewLine;
          }
        }
      }

      return _voucher_cashier_info;

    } // VoucherCashierInfo

    /// <summary>
    /// Return the exchange info for the float dual charge.
    /// </summary>
    /// <returns></returns>
    string[] VoucherExchangeInfo()
    {
      // Returns a 20-slot array holding the exchange-rate table, or all nulls when floor dual
      // currency is off or at most one currency is allowed. Slot 0 is always left null because
      // _idx is incremented before each write.
      String[] _html;
      int _idx = 0;

      _html = new String[20];

      if (WELVOLIA.Common.Misc.IsFloorDualCurrencyEnabled())
      {
        List<CurrencyExchangeType> _types = new List<CurrencyExchangeType>();
        List<CurrencyExchange> _allowed_currencies = null;
        CurrencyExchange _national_currency = null;

        _types.Add(CurrencyExchangeType.CURRENCY);

        // Only the CURRENCY exchange type is requested. The national currency and the allowed list
        // are both returned through out parameters.
        CurrencyExchange.GetAllowedCurrencies(true, _types, false, false, false, false, out _national_currency, out _allowed_currencies);
        if (_allowed_currencies.Count > 1)
        {
          _idx++;
          _html[_idx] = " <table border='0' cellpadding='0' cellspacing='0' width='100%'>                                      ";
          _html[_idx] = _html[_idx] + "   <tr>                                                                                              ";
          _html[_idx] = _html[_idx] + "     <td colspan='5' align='center'><b>" + Resource.String("STR_VOUCHER_EXCHANGE_RATE") + "</b></td> ";
          _html[_idx] = _html[_idx] + "   </tr>                                                                                             ";
          _html[_idx] = _html[_idx] + "   <tr>                                                                                              ";
          _html[_idx] = _html[_idx] + "     <td>&nbsp;</td>                                                                                 ";
          _html[_idx] = _html[_idx] + "  </tr></br/>                                                                                        ";

          // Each non-national currency becomes one row, "1 CODE = rate NATIONAL". For example, two
          // foreign currencies fill slots 1 to 4: the table head, two rows and the closing tag.
          foreach (CurrencyExchange _curr in _allowed_currencies)
          {
            if (_national_currency.CurrencyCode != _curr.CurrencyCode)
            {
              _idx++;

              _html[_idx] = " <tr>                                                                                             ";
              _html[_idx] = _html[_idx] + "   <td align='center' style='width: 5%;'>1</td>                                                  ";
              _html[_idx] = _html[_idx] + "   <td align='left' style='width: 11%;'>" + _curr.CurrencyCode + "</td>                           ";
              _html[_idx] = _html[_idx] + "   <td align='center' style='width: 5%;'>=</td>                                                  ";
              _html[_idx] = _html[_idx] + "   <td align='right'>" + _curr.ChangeRate + "</td>                                                ";
              _html[_idx] = _html[_idx] + "   <td align='right' style='width: 11%;'>" + _national_currency.CurrencyCode + "</td>                ";
              _html[_idx] = _html[_idx] + "</tr>                                                                                            ";
            }
          } // foreach

          _idx++;

          _html[_idx] = "</table><br/><br/>                                                                                    ";
        } // if
      }

      return _html;
    } // VoucherExchangeInfo

    /// <summary>
    /// Return a DEFAULT Signatures room
    /// </summary>
    /// <returns></returns>
    string GetDefaultSignatureRoom(Boolean ShowAuthorizedBy)
    {
      // Builds the signature block: a title, a client signature line with two blank rows, an
      // optional authorized-by line with two more blank rows, and a thick rule.
      return "" + 
      "<center><b>" + Resource.String("STR_VOUCHER_SIGN_TITLE") + "</b></center>" +
      "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">" +
      "<tr><td>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SIGN_CLIENT") + ":</td></tr>" +
      "<tr><td>&nbsp;</td></tr>" +
      "<tr><td>&nbsp;</td></tr>" +
      (ShowAuthorizedBy ? "<tr><td>" + Resource.String("STR_VOUCHER_CARD_HANDPAY_SIGN_AUTHORIZED_BY") + ":</td></tr>" : string.Empty) +
      "<tr><td>&nbsp;</td></tr>" +
      "<tr><td>&nbsp;</td></tr>" +
      "</table>" +
      "<hr noshade size=\"4\">";
    } // GetDefaultSignatureRoom

    /// <summary>
    /// Returns label serie;
    /// </summary>
    /// <param name="serie"></param>
    /// <returns></returns>
    private string GetLabelSerie(string serie)
    {
      // Concatenates the Mode.02 branch and the requested series code, each defaulting to empty.
      // For example, branch B1 and series DC give "B1DC". When both are empty the folio line gets
      // no series text.
      return string.Format("{0}{1}", GeneralParam.GetString("Cashier.Voucher.Mode.02", "Branch", String.Empty),
                                                    GeneralParam.GetString("Cashier.Voucher.Mode.02", serie, String.Empty));
    }

    /// <summary>
    /// Sets the value referenced by the parameter m_dictionary
    /// </summary>
    /// <param name="Key"></param>
    /// <param name="Value"></param>
    public void SetValue(String Key, Object Value)
    {
      // Adds the key or overwrites its value, so calling it again for the same column simply
      // replaces what will be saved.
      if (!m_dictionary.ContainsKey(Key))
      {
        m_dictionary.Add(Key, Value);
      }
      else
      {
        m_dictionary[Key] = Value;
      }
    }

    /// <summary>
    /// Sets the Internet Explorer page setup used to print the vouchers
    /// </summary>
    /// <returns></returns>
    public static bool PageSetup()
    {
      // Writes the Internet Explorer page setup under the current user, one value at a time. The
      // method stops and returns false at the first failure, so values written before the failure
      // stay changed.
      RegistryKey key = Registry.CurrentUser;

      try{
      
        key = key.OpenSubKey("Software\\Microsoft\\Internet Explorer\\PageSetup", true);
      
      } catch (Exception _ex){
        
        Log.Error("PageSetup. Error reading registry PageSetup key. " + _ex.Message);
        return false;
      }
      
      // OpenSubKey returns null when the key does not exist, and nothing is written then.
      if (key == null)
      {
        Log.Error("PageSetup. Registry key does not exist");
        return false;
      }
      
      // Set Page and Header
      
      try {
        key.GetValue("header");
        // The header and footer are cleared and the top and bottom margins set to 0 so the voucher
        // prints without browser page decorations.
        key.SetValue("header", "");
      } catch (Exception _ex){
        Log.Error("PageSetup. Error updating header key on registry PageSetup. " + _ex.Message);
        return false;  
      }

      try {
        key.GetValue("footer");
        key.SetValue("footer", "");
      } catch (Exception _ex){
        Log.Error("PageSetup. Error updating footer key on registry PageSetup. " + _ex.Message);
        return false;
      }
      
      //- Set margin-top
      try {
        key.GetValue("margin_top");
        key.SetValue("margin_top", "0");
      } catch (Exception _ex){
        Log.Error("PageSetup. Error updating margin_top key on registry PageSetup. " + _ex.Message);
        return false;
      }


      //- Set margin-bottom
      try {
        key.GetValue("margin_bottom");
        key.SetValue("margin_bottom", "0");
      } catch (Exception _ex){
        Log.Error("PageSetup. Error updating margin_bottom key on registry PageSetup. " + _ex.Message);
        return false;
      }

      //- Set margin-left
      PrintDocument _print_document = new PrintDocument();
      String _printer_name;
      decimal _margin_left;
      decimal _margin_right;

      // The printer name comes from a new PrintDocument and is upper-cased, so the CUSTOM_SIZE
      // match below ignores case.
      _printer_name = _print_document.PrinterSettings.PrinterName.ToUpper();

      // Left margin 0.16 and right margin 0 apply to every printer unless its name contains
      // CUSTOM_SIZE, in which case both come from general params with the same defaults.
      _margin_left = 0.16m;
      _margin_right = 0;

      if (_printer_name.Contains("CUSTOM_SIZE"))
      {
        _margin_left = GeneralParam.GetDecimal("Cashier.Voucher", "PrinterCustomSize.Margin.Left", 0.16m);
        _margin_right = GeneralParam.GetDecimal("Cashier.Voucher", "PrinterCustomSize.Margin.Right",0);
      }

      try {
        key.GetValue("margin_left");
        // The margin is converted from local number format with LocalNumberToDBNumber before being
        // stored in the registry.
        key.SetValue("margin_left", WELVOLIA.Common.Format.LocalNumberToDBNumber(_margin_left.ToString()));
      } catch (Exception _ex){
        Log.Error("PageSetup. Error updating margin_left key on registry PageSetup. " + _ex.Message);
        return false;
      }

      // Right
      try {
        key.GetValue("margin_right");
        key.SetValue("margin_right", WELVOLIA.Common.Format.LocalNumberToDBNumber(_margin_right.ToString()));
      } catch (Exception _ex){
        Log.Error("PageSetup. Error updating margin_right key on registry PageSetup. " + _ex.Message);
        return false;
      }

      // Shrink_To_Fit
      try {
        key.GetValue("Shrink_To_Fit");
        // Shrink_To_Fit is the last value written; reaching the end means every value was set.
        key.SetValue("Shrink_To_Fit", "yes");
      } catch (Exception _ex){
        Log.Error("PageSetup. Error updating Shrink_To_Fit key on registry PageSetup. " + _ex.Message);
        return false;
      }

      return true;
    } // PageSetup

    /// <summary>
    /// Gets Voucher file name
    /// </summary>
    /// <returns></returns>
    public string GetFileName()
    {
      // Writes VoucherHTML to Voucher.html in the current directory, overwriting any earlier file,
      // and returns its full path.
      StreamWriter _sw = null;
      String _file_name;

      // Create a file name for this page.
      _file_name = "Voucher.html";
      try
      {
        _file_name = Path.Combine(Directory.GetCurrentDirectory(), _file_name);
        _sw = new StreamWriter(new FileStream(_file_name, FileMode.Create, FileAccess.Write));
        _sw.BaseStream.Seek(0, SeekOrigin.Begin);
        _sw.Write(VoucherHTML);
      }
      catch (Exception ex)
      {
        Log.Error("Print. Error writing html voucher. File: " + _file_name.ToString());
        Log.Exception(ex);
      }
      finally
      {
        if (_sw != null)
        {
          _sw.Close();
        }
        // The path is stored in VoucherFileName and returned even when writing failed; the failure
        // is only logged.
        VoucherFileName = _file_name;
      }

      return _file_name;
    }

    /// <summary>
    /// Loads HEADER into the instance
    /// </summary>
    public void LoadHeader(String Value)
    {
      // Only sets the header text; it takes effect when LoadVoucherGeneralData splits it into
      // lines.
      VoucherHeader = Value;
    }

    /// <summary>
    /// Loads FOOTER into the instance
    /// </summary>
    /// <param name="Footer"></param>
    /// <param name="ExtraFooter"></param>
    public void LoadFooter(String Footer, String ExtraFooter)
    {
      // Replaces the footer and appends ExtraFooter on a new line when it is not empty.
      VoucherFooter = Footer;

      if (ExtraFooter != "")
      {
        VoucherFooter = VoucherFooter + "\n" + ExtraFooter;
      }
    }

    /// <summary>
    /// Loads FOOTER into the instance
    /// </summary>
    /// <param name="Footer"></param>
    /// <param name="ExtraFooter"></param>
    public void LoadFooter(String Footer, String ExtraFooter, Boolean IsTerminalDrawEnabled)
    {
      // With terminal draw enabled, the footer is appended to the existing one instead of
      // replacing it. For example, an existing "A", Footer "B" and ExtraFooter "C" give "A\nB\nC".
      // Without terminal draw the result is "B\nC".
      if (IsTerminalDrawEnabled)
      {
        VoucherFooter = VoucherFooter + "\n" + Footer;
      }
      else
      {
        VoucherFooter = Footer;
      }

      if (ExtraFooter != "")
      {
        VoucherFooter = VoucherFooter + "\n" + ExtraFooter;
      }
    }

    /// <summary>
    /// Loads VOUCHER STRUCTURE into the instance
    /// </summary>
    public void LoadVoucher(String VoucherName)
    {
      String _html;

      _html = "";
      try
      {
        // The voucher structure is a resource string named by VoucherName. A read error or an
        // empty result is logged, and processing continues with an empty template.
        _html = Resource.String(VoucherName);
      }
      catch (Exception _ex)
      {

        Log.Error("Error reading voucher structure file from resource." + VoucherName);
        Log.Exception(_ex);
      }

      if (String.IsNullOrEmpty(_html))
      {
        Log.Error("LoadVoucher. Voucher retrieved from Db is empty. Voucher: " + VoucherName);
      }

      Int32 _idx;
      Boolean _replace;
      String _tag;

      _replace = false;
      // A hidden undo div is inserted right after the first "@VOUCHER_HEADER</div>", and only when
      // that exact tag exists.
      _tag = "@VOUCHER_HEADER</div>";
      _idx = _html.IndexOf(_tag);     
      if (_idx >= 0)
      {
        _idx += _tag.Length;
        _replace = true;
      }
      if (_replace)
      {
        _html = _html.Insert(_idx, "<div id=\"HIDDEN_UNDO_OPERATION_TEXT\"></div>");
      }

      //------

      // Add DUAL CURRENCY section     
      _replace = false;
      // When floor dual currency is enabled, the @HIDDEN_EXCHANGE_TEXT placeholder goes right
      // after the first @VOUCHER_CASHIER_INFO, where LoadVoucherGeneralData fills the exchange
      // table.
      _tag = "@VOUCHER_CASHIER_INFO";
      _idx = _html.IndexOf(_tag);
      if (_idx >= 0 && WELVOLIA.Common.Misc.IsFloorDualCurrencyEnabled())
      {
        _idx += _tag.Length;
        _replace = true;
      }
      if (_replace)
      {
        _html = _html.Insert(_idx, "@HIDDEN_EXCHANGE_TEXT");
      }

      //------

      // Add REPRINT
      _replace = false;
      // The tag is searched again and the reprint div is inserted directly after it. It therefore
      // ends up before the exchange placeholder: "@VOUCHER_CASHIER_INFO<div
      // id="HIDDEN_REPRINT_TEXT"></div>@HIDDEN_EXCHANGE_TEXT".
      _tag = "@VOUCHER_CASHIER_INFO";
      _idx = _html.IndexOf(_tag);
      if (_idx >= 0)
      {
        _idx += _tag.Length;
        _replace = true;
      }
      if (_replace)
      {
        _html = _html.Insert(_idx, "<div id=\"HIDDEN_REPRINT_TEXT\"></div>");
      }
      //------

      VoucherHTML = _html;

    } // LoadVoucher

    /// <summary>
    /// SetTerminalName
    /// </summary>
    /// <param name="SqlTrx">SqlTransaction</param>
    /// <param name="HandpayId">HandpayId</param>
    protected void SetTerminalName(SqlTransaction SqlTrx, Int64 HandpayId)
    {
      Handpays _operation;
      String _terminal_name = String.Empty;

      // Reads the handpay by id and supplies its terminal name for the @VOUCHER_EGM_NAME line that
      // VoucherCashierInfo emits.
      Handpays.GetHandpayFromHandpayId(HandpayId, SqlTrx, out _operation);

      _terminal_name = _operation.Hp_Te_Name;
      AddMultipleLineString("VOUCHER_EGM_NAME", _terminal_name);

    } // SetTerminalName

    /// <summary>
    /// Sets header, footer, date and cashier info values
    /// </summary>
    /// <param name="AddFooter"></param>
    /// <param name="ShowTerminalName"></param>
    protected void LoadVoucherGeneralData(Boolean AddFooter = true, Boolean ShowTerminalName = false)
    {
      String[] _splitted_str;
      String[] _footer_html;
      String[] _cashier_html;
      Int32 _rows;
      Boolean _is_accounting_value;
      Boolean _form;

      // The footer counts as a form when HTML encoding would change it and US functionality is on.
      // For example, "<b>Thanks</b>" is passed whole as one element instead of being split into
      // lines.
      _form = VoucherFooter != HttpUtility.HtmlEncode(VoucherFooter) && Misc.ShowUSFunctionalities();

      // Header
      if (!String.IsNullOrEmpty(VoucherHeader))
      {
        // Literal backslash-n pairs in the stored header become real line breaks before splitting.
        // For example, "Line1\nLine2" typed with a backslash gives two header lines.
        _splitted_str = VoucherHeader.Replace("\\n", "\n").Split(new Char[] { '\n' });
      }
      else
      {
        _splitted_str = new String[] { "" };
      }
      AddMultipleLineString("VOUCHER_HEADER", _splitted_str);

      // Logo
      AddString("VOUCHER_LOGO", "");

      // Voucher date
      VoucherDateTime = WGDB.Now;
      // The date is taken here, before VoucherCashierInfo runs, because the mode 1 layout prints
      // VoucherDateTime.
      AddDateTime("VOUCHER_DATE_TIME", VoucherDateTime);

      // Cashier info
      _cashier_html = VoucherCashierInfo(ShowTerminalName);
      AddMultipleLineString("VOUCHER_CASHIER_INFO", _cashier_html);

      // Dual currency table
      _cashier_html = VoucherExchangeInfo();
      // The exchange rows are already HTML, so all three extra flags are passed as false.
      AddMultipleLineString("HIDDEN_EXCHANGE_TEXT", _cashier_html,false,false,false);

      // Footer

      if (!String.IsNullOrEmpty(VoucherFooter))
      {
        if(_form)
        {
          _footer_html = new[] { VoucherFooter};
        }
        else
        {
          _rows = 0;
          _footer_html = VoucherFooter.Replace("\\n", "\n").Split(new Char[] { '\n' });

          // GetUpperBound(0) gives the last index of the split footer. For example, three lines
          // give 2, and a final line that is exactly one space becomes " .".
          _rows = _footer_html.GetUpperBound(_rows);

          if (_footer_html[_rows].CompareTo(" ") == 0)
          {
            _footer_html[_rows] = _footer_html[_rows] + ".";
          }
        }

      }
      else
      {
        _footer_html = new String[] { "" };
      }

      // Marker, multi-denomination handpay and no-won handpay vouchers pass false as the
      // accounting flag to the footer call; every other type passes true.
      switch (VoucherType)
      {
        case CashierVoucherType.JackpotAmpliationMarker:
        case CashierVoucherType.CorrectionConstanciaJackpotMarker:
        case CashierVoucherType.CorrectionConstanciaMixedJackpotMarker:
        case CashierVoucherType.CorrectionConstanciaConstanciaMarker:
        case CashierVoucherType.CorrectionConstanciaMixedMarker:
        case CashierVoucherType.GetMarker:
        case CashierVoucherType.PaybackMarker:
        case CashierVoucherType.VoucherMultiDenominationPayoutHandpay:
        case CashierVoucherType.VoucherHandpayNoWon:
          _is_accounting_value = false;
          break;

        default:
          _is_accounting_value = true;
          break;
      }

      if (AddFooter)
      {
        // A form footer goes as a single element with the last flag set, instead of the
        // line-by-line accounting call.
        if(_form)
          AddMultipleLineString("VOUCHER_FOOTER", _footer_html,false,false,true);
        else
          AddMultipleLineString("VOUCHER_FOOTER", _footer_html, _is_accounting_value);
      }

    } // LoadVoucherGeneralData

    /// <summary>
    /// Sets header, footer and date values
    /// </summary>
    protected void LoadVoucherCageGeneralDataFromGUI(String[] VcInfo)
    {
      // Same header, logo and date steps as LoadVoucherGeneralData, but the cashier info comes
      // from the caller.
      String[] _splitted_str;

      // Header

      if (!String.IsNullOrEmpty(VoucherHeader))
      {
        _splitted_str = VoucherHeader.Replace("\\n", "\n").Split(new Char[] { '\n' });
      }
      else
      {
        _splitted_str = new String[] { "" };
      }

      AddMultipleLineString("VOUCHER_HEADER", _splitted_str);

      // Logo
      AddString("VOUCHER_LOGO", "");

      // Voucher date
      VoucherDateTime = WGDB.Now;
      AddDateTime("VOUCHER_DATE_TIME", VoucherDateTime);

      // Session details
      VcInfo[0] = Resource.String("STR_VOUCHER_CAGE_NEW_OPERATION_SESSION") + ": " + VcInfo[0];
      // VcInfo must hold at least four elements and is modified in place. Elements 0 and 1 get
      // session and user labels, element 2 is replaced by the voucher id, and element 3 is
      // cleared.
      VcInfo[1] = Resource.String("STR_VOUCHER_CAGE_NEW_OPERATION_USER") + ": " + VcInfo[1];
      VcInfo[2] = Resource.String("STR_VOUCHER_VOUCHER_ID") + ": " + VoucherId.ToString();
      VcInfo[3] = "";

      AddMultipleLineString("VOUCHER_CAGE_NEW_OPERATION_INFO", VcInfo);
      // Footer
      String[] _aux_voucher;

      if (!String.IsNullOrEmpty(VoucherFooter))
      {
        Int32 _rows = 0;
        // The footer gets the same split and last-line treatment as in LoadVoucherGeneralData,
        // without the form check.
        _aux_voucher = VoucherFooter.Replace("\\n", "\n").Split(new Char[] { '\n' });

        _rows = _aux_voucher.GetUpperBound(_rows);

        if (_aux_voucher[_rows].CompareTo(" ") == 0)
        {
          _aux_voucher[_rows] = _aux_voucher[_rows] + ".";
        }
      }
      else
      {
        _aux_voucher = new String[] { "" };
      }

      AddMultipleLineString("VOUCHER_FOOTER", _aux_voucher);
    } // LoadVoucherCageGeneralDataFromGUI

    /// <summary>
    /// Load voucher denominations
    /// </summary>
    /// <param name="Denominations"></param>
    public virtual void LoadDenominations(List<WELVOLIA.Common.Domain.DTO.CurrencyDenomination> Denominations)
    {
    }

    /// <summary>
    /// Save Voucher
    /// </summary>
    /// <param name="SQLTransaction"></param>
    public bool Save(SqlTransaction SQLTransaction)
    {
      // Saving without an operation id leaves the @VOUCHER_OPERATION_ID lines to be stripped and
      // stores 0 as CV_OPERATION_ID.
      return Save(0, SQLTransaction);
    }

    /// <summary>
    /// Save Voucher
    /// </summary>
    /// <param name="OperationId"></param>
    /// <param name="SQLTransaction"></param>
    public bool Save(Int64 OperationId, SqlTransaction SQLTransaction)
    {

      Int64 _account_id;

      // An operation id of 0 is only logged; saving continues.
      if (OperationId == 0)
      {
        // 'Drawing' uses this method to persist voucher but doesn't have an operation Id
        Misc.WriteLog(String.Format("[VoucherPrint] Print 'Otros Tickets' voucher - Type='{0}'", this.GetType().ToString()), Log.Type.Message);
      }

      // The operation code and parameters are resolved again at save time, from the operation when
      // no code was given, or reloaded for any positive code. Otherwise those from construction
      // are kept.
      if ( OperationCode == OperationCode.NOT_SET && OperationId > 0)
      {
        GetOperationCodeByOperationId(OperationId, SQLTransaction);
        m_voucher_params = OperationVoucherParams.OperationVoucherDictionary.GetParameters(OperationCode);
        NumPendingCopies = m_voucher_params.PrintCopy;
      }
      else if ((int)OperationCode > 0)
      {
        m_voucher_params = OperationVoucherParams.OperationVoucherDictionary.GetParameters(OperationCode);
        NumPendingCopies = m_voucher_params.PrintCopy;
      }

      // When the operation's parameters say not to generate a voucher, nothing is written and the
      // save still counts as a success.
      if (!m_voucher_params.Generate)
      {
        return true;
      }

      if (OperationId > 0)
      {
        // The account is stored only when the operation has one; the lookup uses the transaction
        // passed in.
        if (Operations.DB_GetAccountIdFromOperation(OperationId, out _account_id, SQLTransaction))
        {
          SetValue("CV_ACCOUNT_ID", _account_id);
        }

        // Every operation id placeholder gets the label and id. For example, id 123 gives the
        // STR_FRM_VOUCHERS_REPRINT_014 text followed by ": 123".
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_OPERATION_ID",
          Resource.String("STR_FRM_VOUCHERS_REPRINT_014") + ": " + OperationId.ToString());
      }

      // Runs after the replacement, so it only removes placeholders left over when no operation id
      // was given, together with their line break.
      VoucherHTML = VoucherHTML.Replace("@VOUCHER_OPERATION_ID<br>", "");

      SetValue("CV_HTML", VoucherHTML);
      
      SetValue("CV_OPERATION_ID", OperationId);

      // The row update goes through SqlTrx from construction, not through the SQLTransaction
      // argument.
      return VoucherSaveDictionary();
    }

    /// <summary>
    /// Saves VOUCHER
    /// </summary>
    public Boolean VoucherSaveDictionary()
    {
      // An empty map means there is nothing to update and counts as success.
      if (m_dictionary.Count == 0)
      {
        return true;
      }

      string _str_sql;
      string _str_param;
      int _param_index;

      System.Data.SqlClient.SqlCommand _sql_command;

      _sql_command = new System.Data.SqlClient.SqlCommand();
      _sql_command.Connection = SqlTrx.Connection;
      _sql_command.Transaction = SqlTrx;

      try
      {
        _str_sql = "";

        _str_sql += "UPDATE   CASHIER_VOUCHERS ";
        _param_index = 1;
        // Builds "UPDATE CASHIER_VOUCHERS SET key1 = @p1 , key2 = @p2 ... WHERE CV_VOUCHER_ID =
        // @pVoucherId". Names and parameters come from the same loop, so they stay paired whatever
        // the enumeration order.
        foreach (String _key in m_dictionary.Keys)
        {
          _str_param = "@p" + _param_index;
          _str_sql += _param_index == 1 ? "  SET   " : "       , ";
          _str_sql += _key + " = " + _str_param;

          // Currency values are converted to Decimal before binding. Any other value is bound as
          // it is, and its SQL type is inferred by SqlParameter.
          if (m_dictionary[_key] is Currency)
          {
            Decimal _value;

            _value = (Decimal)((Currency)m_dictionary[_key]);

            _sql_command.Parameters.Add(new SqlParameter(_str_param, _value));
          }
          else
          {
            _sql_command.Parameters.Add(new SqlParameter(_str_param, m_dictionary[_key]));
          }
          _param_index += 1;
        }
        _str_sql += " WHERE   CV_VOUCHER_ID   = @pVoucherId ";

        _sql_command.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = VoucherId;

        _sql_command.CommandText = _str_sql;

        // Success requires exactly one updated row. Any other count returns false, and exceptions
        // are logged and also return false.
        if (_sql_command.ExecuteNonQuery() != 1)
        {
          return false;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // VoucherSaveDictionary

    /// <summary>
    /// Returns CV_SEQUENCE from the first CASHIER_VOUCHERS row for the operation whose CV_TYPE is
    /// at least 2. No row, a null value or any error gives 0, and the value must be a bigint to
    /// unbox.
    /// </summary>
    internal Int64 GetSecuenceId_B(Int64 OperationId, SqlTransaction Trx)
    {
      Object _scalar;
      Int64 _sequence_id;

      _sequence_id = 0;
      try
      {
        StringBuilder _sql_str;

        _sql_str = new StringBuilder();

        _sql_str.AppendLine("SELECT   CV_SEQUENCE                      ");
        _sql_str.AppendLine("  FROM   CASHIER_VOUCHERS                 ");
        _sql_str.AppendLine(" WHERE   CV_OPERATION_ID  = @pOperationId ");
        _sql_str.AppendLine("   AND   CV_TYPE         >= 2             ");


        using (SqlCommand _sql_command = new SqlCommand(_sql_str.ToString(), Trx.Connection, Trx))
        {
          _sql_command.Parameters.Add("@pOperationId", SqlDbType.BigInt).Value = OperationId;

          _scalar = _sql_command.ExecuteScalar();

          if (_scalar != null && _scalar != DBNull.Value)
          {
            _sequence_id = ((Int64)_scalar);
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _sequence_id;
    } // GetSecuenceId_B

    /// <summary>
    /// Sets the signature room of the voucher by its type
    /// </summary>
    /// <param name="VoucherType"></param>
    internal void SetSignatureRoomByVoucherType(Type VoucherType)
    {
      Boolean _visible;
      String _tag;

      // Maps the voucher class to its visibility param and placeholder tag. Get and payback
      // markers always show the room, and any class not listed throws.
      if (VoucherType == typeof(Bralavia.Vouchers.Application.VoucherBusinessLogics.VoucherCardHandpay))
      {
        _visible = GeneralParam.GetBoolean("Cashier.Voucher", "Handpay.SignaturesRoom");
        _tag = "@VOUCHER_CARD_HANDPAY_SIGNATURES_ROOM";
      }
      else if (VoucherType == typeof(VoucherHandpayAuthorized))
      {
        _visible = GeneralParam.GetBoolean("Cashier.Voucher", "Handpay.SignaturesRoom");
        _tag = "@VOUCHER_AUTHORITZATION_SIGNATURES";
      }
      else if (VoucherType == typeof(VoucherGetMarker))
      {
        _visible = true;
        _tag = "@VOUCHER_AUTHORITZATION_SIGNATURES";
      }
      else if (VoucherType == typeof(VoucherPaybackMarker))
      {
        _visible = true;
        _tag = "@VOUCHER_AUTHORITZATION_SIGNATURES";
      }
      else if (VoucherType == typeof(VoucherCashOut) || VoucherType == typeof(VoucherCashOutPrize))
          {
        _visible = GeneralParam.GetBoolean("Cashier.Voucher", "Redeem.SignaturesRoom");
        _tag = "@VOUCHER_REDEEM_SIGNATURES_ROOM";
      }
      else
      {
        throw new Exception("The voucher type passed like a parameter is invalid to get a Signature room");
      }

      if (_visible)
      {
        // A visible room always includes the authorized-by line; otherwise the tag is replaced
        // with an empty string.
        SetParameterValue(_tag, GetDefaultSignatureRoom(true));
      }
      else
      {
        SetParameterValue(_tag, "");
      }
    } // SetSignatureRoomByVoucherType

    #endregion // Constructors & Destructors

    #region Public Methods

    /// <summary>
    /// Returns the terminal draw mode
    /// </summary>
    public static bool IsTerminalDraw()
    {
      // Compares the mode as raw text, so only exactly "8" counts, and also requires the
      // CashDesk.Draw.02 Enabled flag.
      return (GeneralParam.GetString("Cashier.Voucher", "Mode", "0") == "8" && GeneralParam.GetBoolean("CashDesk.Draw.02", "Enabled", false));
    }

    /// <summary>
    /// Gets HTML value from Cashier Voucher
    /// </summary>
    /// <returns></returns>
    public String GetHTML()
    {
      StringBuilder _sb;
      String _value;

      _sb = new StringBuilder();

      // The inner query finds the highest operation id among rows with this voucher id. The outer
      // query returns the HTML of every row with that operation id, with null HTML read as empty.
      _sb.AppendLine("  SELECT  ISNULL(CV_HTML,'')                              ");
      _sb.AppendLine("    FROM  CASHIER_VOUCHERS                                ");
      _sb.AppendLine("   WHERE  CV_OPERATION_ID IN (SELECT MAX(CV_OPERATION_ID) ");
      _sb.AppendLine("    FROM  CASHIER_VOUCHERS                                ");
      _sb.AppendLine("   WHERE  CV_VOUCHER_ID = @pVoucherId)                    ");
      _value = string.Empty;
      using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
      {
        _sql_command.Parameters.Add("@pVoucherId", SqlDbType.BigInt).Value = VoucherId;
        using (SqlDataReader _reader = _sql_command.ExecuteReader())
        {
          DataTable _table = new DataTable();
          _table.Load(_reader);
          foreach (DataRow _row in _table.Rows)
          {
            // All matching HTML values are concatenated in reader order. No matching row returns
            // the empty string.
            _value += _row[0];
          }
        }
      }
      return _value;
    }

    #endregion // Public Methods

  } // class Voucher
} // namespace WELVOLIA.CommonA
