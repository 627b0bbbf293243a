/*
 * Builds the HTML voucher printed when promotion credit on an account is cancelled or awarded. The
 * constructor picks the voucher series from the credit type of a lone promotion row and chooses
 * the title. It then walks every promotion row with a positive balance and appends one detail row
 * per promotion into the section for its credit type: non-redeemable, in-kind non-redeemable,
 * redeemable, in-kind redeemable or points. While walking, it sums the balances per section. After
 * the loop it closes every detail placeholder and writes a section's heading, and for most
 * sections its total, only when that section's sum is positive. The private helpers return HTML
 * table fragments or set placeholders, and AddPromotionTaxes adds the tax lines for in-kind
 * prizes.
 */
namespace WELVOLIA.Common {
  using System;
  using System.Data;
  using System.Text;
  using System.Data.SqlTypes;
  using System.Data.SqlClient;
  using System.Web.UI;
  using System.Web.UI.WebControls;
  using System.Web.UI.HtmlControls;

  public partial class VoucherPromoLost : WELVOLIA.CommonA.Voucher {

    #region " Constructor "

    /// <summary>
    /// Initializes a new instance of the VoucherPromoLost class using the specified voucher account information, record id, split information,
    /// printing debugging mode indicator, promotion data, reward flag, single ticket flag, operationId, promotional tito ticket, database transaction.
    /// </summary>
    /// <param name="VoucherAccountInfo">The voucher account information.</param>
    /// <param name="AccountId">The record id.</param>
    /// <param name="SplitInformation">The split information.</param>
    /// <param name="Mode">Printing mode for strings semantic debugging: Y - includes string ordering and column widths.</param>
    /// <param name="Promotions">The promotion data.</param>
    /// <param name="IsReward">The reward flag: TRUE - is a reward voucher, FALSE - otherwise.</param>
    /// <param name="SingleTicket">The single ticket flag: TRUE - single ticket, FALSE - otherwise.</param>
    /// <param name="OperationCode">The operationId.</param>
    /// <param name="PromotionalTitoTicket">The promotional tito ticket.</param>
    /// <param name="SQLTransaction">The database transaction.</param>
    public VoucherPromoLost (String[] VoucherAccountInfo,
                        Int64 AccountId,
                        TYPE_SPLITS SplitInformation,
                        PrintMode Mode,
                        DataTable Promotions,
                        Boolean IsReward,
                        Boolean SingleTicket,
                        OperationCode OperationCode,
                        String PromotionalTitoTicket,
                        SqlTransaction SQLTransaction,
                        Int64 OperationId = 0)
      : base(OperationId, Mode, OperationCode, SQLTransaction) {

      // The template is loaded before any value or placeholder below is set.
      LoadVoucher ("Voucher.Promo.Lost");
              
      // Account Id
      SetValue ("CV_ACCOUNT_ID", AccountId);

      // The credit type is only read when the table holds exactly one promotion; with zero or
      // several rows it stays UNKNOWN, so two rows in the new series mode end up on the PP series.
      ACCOUNT_PROMO_CREDIT_TYPE _promo_credit_type;
      _promo_credit_type = ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN;

      if (Promotions != null && Promotions.Rows.Count == 1)
      {
          // The stored value is unboxed straight to the enum, so the column must hold the enum's
          // underlying integer type.
          _promo_credit_type = (ACCOUNT_PROMO_CREDIT_TYPE)Promotions.Rows[0]["acp_credit_type"];
      }

      VoucherSequenceId = SequenceId.VouchersSplitA;
      // In the new series mode a redeemable promotion uses PR, or PS with the PromotionSystem
      // voucher type when that series is enabled; every other credit type, UNKNOWN included, uses
      // PP. Outside that mode VouchersSplitA stays.
      if (Misc.IsVoucherModeMelnolorNewSeries())
      {
          if (_promo_credit_type == ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE)
          {
              VoucherSequenceId = SequenceId.PR;
              this.SetValue("CV_TYPE", CashierVoucherType.Promotion_RE_Prize);
              if (Misc.IsEnabledSeriePS())
              {
                  VoucherSequenceId = SequenceId.PS;
                  this.SetValue("CV_TYPE", CashierVoucherType.PromotionSystem);
              }
          }
          else
          {
              VoucherSequenceId = SequenceId.PP;  
          }
      }
      

      LoadVoucherGeneralData (true);
 
      AddMultipleLineString ("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // First Ticket "Promotional Butaques: 000 000 000" OR "Melnolor Creditat a Compte: 000 000 000"
      if ((!String.IsNullOrEmpty(PromotionalTitoTicket)) & SingleTicket)
      {
        // The ticket line is printed only for a single ticket with a non-empty ticket number;
        // otherwise the placeholder gets an empty string so nothing shows.
        AddString("PROMOTIONAL_TITO_TICKET", Resource.String ("STR_VOUCHER_PROMO_PROMOTIONAL_TITO_TICKET") + ": " + PromotionalTitoTicket);
      } 
      else 
      {
        AddString ("PROMOTIONAL_TITO_TICKET", "");
      }

      // Promotion Cancelled/Awarded
      String _action;
      // Starts from the general awarded or cancelled title, which the credit-type lookup below
      // receives as its fallback value.
      if (IsReward)
      {
        _action = GeneralParam.GetString("Cashier.Voucher", "VoucherOnPromotionAwarded.Title");
      }
      else
      {
        _action = GeneralParam.GetString("Cashier.Voucher", "VoucherOnPromotionCancelled.Title");
      }
      if (IsReward)
      {
        // Only awarded vouchers get a credit-type specific title: NR1, NR2 and NR3 read the .NR
        // key, REDEEMABLE reads the .RE key, and POINT or any other type keeps the general title.
        switch (_promo_credit_type)
        {
          case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
          case ACCOUNT_PROMO_CREDIT_TYPE.NR2:
          case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
            _action = GeneralParam.GetString("Cashier.Voucher", "VoucherOnPromotionAwarded.Title.NR", _action);
            break;
          case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:
            _action = GeneralParam.GetString("Cashier.Voucher", "VoucherOnPromotionAwarded.Title.RE", _action);
            break;
          case ACCOUNT_PROMO_CREDIT_TYPE.POINT:
          default:
            break;
        }
      }
      else
      {
        _action = GeneralParam.GetString("Cashier.Voucher", "VoucherOnPromotionCancelled.Title", String.Empty);
      }
      // When the configured titles are empty, the built-in resource text for cancel or reward is
      // used instead.
      if (String.IsNullOrEmpty(_action))
      {
        _action = !IsReward ? Resource.String("STR_VOUCHER_PROMO_CANCEL_TITLE") 
                            : Resource.String("STR_VOUCHER_PROMO_REWARD_TITLE");
      }
      AddString ("PROMO_ACTION", _action);
      // Lays out the detail area as fifteen placeholders: a heading, a detail and a total for each
      // of five sections, in the order NR, UNR, RE, URE, PT. Each one is given a value or an empty
      // string further down, so none stays in the output.
      SetParameterValue ("@VOUCHER_PROMO_DETAILS", "@VOUCHER_PROMO_NR_STRING\n" +
                                                   "@VOUCHER_PROMO_NR_DETAIL\n" +
                                                   "@VOUCHER_PROMO_NR_TOTAL\n" +
                                                   "@VOUCHER_PROMO_UNR_STRING\n" +
                                                   "@VOUCHER_PROMO_UNR_DETAIL\n" +
                                                   "@VOUCHER_PROMO_UNR_TOTAL\n" +
                                                   "@VOUCHER_PROMO_RE_STRING\n" +
                                                   "@VOUCHER_PROMO_RE_DETAIL\n" +
                                                   "@VOUCHER_PROMO_RE_TOTAL\n" +
                                                   "@VOUCHER_PROMO_URE_STRING\n" +
                                                   "@VOUCHER_PROMO_URE_DETAIL\n" +
                                                   "@VOUCHER_PROMO_URE_TOTAL\n" +
                                                   "@VOUCHER_PROMO_PT_STRING\n" +
                                                   "@VOUCHER_PROMO_PT_DETAIL\n" +
                                                   "@VOUCHER_PROMO_PT_TOTAL");

      String _unr_detail;
      _unr_detail = "";

      // Promotions
      MultiPromos.PromoBalance _balance;
      _balance = MultiPromos.PromoBalance.Zero;

      DataRow[] _rows;
      // DataTable.Select keeps only rows with a positive balance and sorts them by credit type, so
      // rows of the same section are appended next to each other.
      _rows = Promotions.Select ("ACP_BALANCE > 0", "ACP_CREDIT_TYPE");


      Currency _balance_row;
      Currency _total_unr;
      Currency _total_ure;
      Object _footer;

      _total_unr = 0;
      _total_ure = 0;

      foreach (DataRow _row in _rows) {

        // ACP_BALANCE is unboxed as Decimal first and then converted, because unboxing straight to
        // Currency would need the boxed value to be a Currency.
        _balance_row = (Currency)(Decimal)_row["ACP_BALANCE"];

        // Each row's text starts as a name and amount line followed by the three tax placeholders
        // and, if present, a footer block; it only reaches the voucher when a section below stores
        // it.
        _unr_detail = NewRow ("@PROMO_NAME", "@BALANCE", true);
        _unr_detail = _unr_detail + "@VOUCHER_PROMO_TAX";
        _unr_detail = _unr_detail + "@VOUCHER_PROMO_STATE_TAX";
        _unr_detail = _unr_detail + "@VOUCHER_PROMO_FEDERAL_TAX";
        
        _footer = _row["ACP_TICKET_FOOTER"];
        // A footer is added only when the column is not DBNull and not blank after trimming; the
        // same test after the switch fills @PROMO_FOOTER.
        if (_footer != DBNull.Value && _footer.ToString().Trim() != "") {
          _unr_detail = _unr_detail + NewFooterRow ();
        }

        // Rows with UNKNOWN, UNR1, UNR2 or NR3 credit build no detail row and add to no total.
        switch ((ACCOUNT_PROMO_CREDIT_TYPE) _row["ACP_CREDIT_TYPE"])
        {
          case ACCOUNT_PROMO_CREDIT_TYPE.UNKNOWN:

            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.NR1:
          case ACCOUNT_PROMO_CREDIT_TYPE.NR2:

            // An italic description line is added only when both optional columns exist and are
            // non-null, the promotion type is one of the listed types and the details are not
            // blank.
            if (_row.Table.Columns.Contains("ACP_PROMO_TYPE") &&
                _row.Table.Columns.Contains("ACP_DETAILS") &&
                _row["ACP_PROMO_TYPE"] != DBNull.Value &&
                _row["ACP_DETAILS"] != DBNull.Value) {
              Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE _type;
              _type = (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE) _row["ACP_PROMO_TYPE"];

              Boolean _add_row; 
              _add_row = false;
              switch (_type) {
                case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.EXTERNAL_NON_REDEEM:
                case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.REDEEMABLE_DOUBLE:
                case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.NON_REDEEMABLE_FREE:
                case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.REDEEMABLE_PARTIAL:
                case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.WITH_DEVOLUTION:
                case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.NON_REDEEMABLE_DOUBLE:
                case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.LIST_SINGLE_PROMOTIONS:
                case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.PLAY_WIN:
                case Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.EXTERNAL_REDEEM:
                  if (_row["ACP_DETAILS"].ToString().Trim() != "") {
                    _add_row = true;
                  }
                  break;
                default:
                  break;
              }
              if (_add_row) {
                _unr_detail = _unr_detail + NewPromoDetailRow (_row["ACP_DETAILS"].ToString().Trim()); 
              }
            }

            // In-kind prizes, with taxes from the account or from the site, go to the UNR section.
            // Their balance goes to _total_unr instead of the non-redeemable sum, the amount text
            // carries the configured UNR label, and the tax lines are added.
            if (_row.Table.Columns.Contains("ACP_PRIZE_TYPE") &&
              _row["ACP_PRIZE_TYPE"] != DBNull.Value)
            {
              if ((Bralavia.Constants.Legacy.Promotions.PrizeType)_row["ACP_PRIZE_TYPE"] == Bralavia.Constants.Legacy.Promotions.PrizeType.InKind1_TaxesFromAccount
                  || (Bralavia.Constants.Legacy.Promotions.PrizeType)_row["ACP_PRIZE_TYPE"] == Bralavia.Constants.Legacy.Promotions.PrizeType.InKind2_TaxesFromSite)
              {
                _total_unr += _balance_row;
                _unr_detail = _unr_detail + "@VOUCHER_PROMO_UNR_DETAIL";
                // The stored value ends with the same placeholder name, so the next row of this
                // section is inserted after this one; the empty assignment after the loop ends the
                // chain.
                SetParameterValue("@VOUCHER_PROMO_UNR_DETAIL", _unr_detail);
                // The amount is written after the row text has been stored, because @BALANCE only
                // exists once that text is in place.
                SetParameterValue("@BALANCE", _balance_row.ToString(false) + " " + Misc.ReadGeneralParams("CashDesk.Draw", "Voucher.UNRLabel"));
                AddPromotionTaxes(_row);
                // This break leaves the whole switch, so the PromoNotRedeemable sum below is
                // skipped for in-kind prizes.
                break;
              }
            }
            // For example, two NR1 rows of 100 and 50 without an in-kind prize type add 150 to
            // PromoNotRedeemable, which feeds the NR section total.
            _balance.Balance.PromoNotRedeemable += (Decimal)_balance_row;

            _unr_detail = _unr_detail + "@VOUCHER_PROMO_NR_DETAIL";
            SetParameterValue("@VOUCHER_PROMO_NR_DETAIL", _unr_detail);
            AddCurrency("BALANCE", _balance_row);
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE:

            // Every redeemable row counts toward the RE total; only EXTERNAL_REDEEM promotions
            // with non-blank details also get an italic description line.
            _balance.Balance.Redeemable += (Decimal)_balance_row;

            if (_row.Table.Columns.Contains("ACP_PROMO_TYPE") &&
                _row.Table.Columns.Contains("ACP_DETAILS") &&
                _row["ACP_PROMO_TYPE"] != DBNull.Value &&
                _row["ACP_DETAILS"] != DBNull.Value) {
              if ( (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE) _row["ACP_PROMO_TYPE"] == Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE.EXTERNAL_REDEEM
                   && _row["ACP_DETAILS"].ToString().Trim() != "") {
                _unr_detail = _unr_detail + NewPromoDetailRow (_row["ACP_DETAILS"].ToString().Trim());
              }
            }

            _unr_detail = _unr_detail + "@VOUCHER_PROMO_RE_DETAIL";
            SetParameterValue("@VOUCHER_PROMO_RE_DETAIL", _unr_detail);
            AddCurrency("BALANCE", (Currency)(Decimal)_row["ACP_BALANCE"]);
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.POINT:

            // Points are summed separately and printed through AddPoint rather than AddCurrency.
            _balance.Points += (Decimal)_balance_row;

            _unr_detail = _unr_detail + "@VOUCHER_PROMO_PT_DETAIL";
            SetParameterValue("@VOUCHER_PROMO_PT_DETAIL", _unr_detail);
            AddPoint("BALANCE", (Points)(Decimal)_row["ACP_BALANCE"]);
            break;

          case ACCOUNT_PROMO_CREDIT_TYPE.UNR1:
          case ACCOUNT_PROMO_CREDIT_TYPE.UNR2:  
          case ACCOUNT_PROMO_CREDIT_TYPE.NR3:
            break;

        case ACCOUNT_PROMO_CREDIT_TYPE.REDEEMABLE_IN_KIND:
                      
              // In-kind redeemable rows get a description line whenever both optional columns are
              // non-null, whatever the promotion type.
              if (_row.Table.Columns.Contains("ACP_PROMO_TYPE") &&
                  _row.Table.Columns.Contains("ACP_DETAILS") &&
                  _row["ACP_PROMO_TYPE"] != DBNull.Value &&
                  _row["ACP_DETAILS"] != DBNull.Value) 
              {
                  Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE _type;
                  _type = (Bralavia.Constants.Legacy.Promotions.PROMOTION_TYPE)_row["ACP_PROMO_TYPE"];
                
                  _unr_detail = _unr_detail + NewPromoDetailRow(_row["ACP_DETAILS"].ToString().Trim());
              }

              // As with NR rows, in-kind prizes add to _total_ure, get tax lines and leave the
              // switch through the break. Other rows add to PromoNotRedeemable but are still
              // printed in the URE section.
              if (_row.Table.Columns.Contains("ACP_PRIZE_TYPE") &&
                  _row["ACP_PRIZE_TYPE"] != DBNull.Value)
              {
                  if ((Bralavia.Constants.Legacy.Promotions.PrizeType)_row["ACP_PRIZE_TYPE"] == Bralavia.Constants.Legacy.Promotions.PrizeType.InKind1_TaxesFromAccount
                      || (Bralavia.Constants.Legacy.Promotions.PrizeType)_row["ACP_PRIZE_TYPE"] == Bralavia.Constants.Legacy.Promotions.PrizeType.InKind2_TaxesFromSite)
                  {
                      _total_ure += _balance_row;
                      _unr_detail = _unr_detail + "@VOUCHER_PROMO_URE_DETAIL";
                      SetParameterValue("@VOUCHER_PROMO_URE_DETAIL", _unr_detail);
                      SetParameterValue("@BALANCE", _balance_row.ToString(false) + " " + Misc.ReadGeneralParams("CashDesk.Draw", "Voucher.UNRLabel"));
                      AddPromotionTaxes(_row);
                      break;
                  }
              }
              _balance.Balance.PromoNotRedeemable += (Decimal)_balance_row;

              _unr_detail = _unr_detail + "@VOUCHER_PROMO_URE_DETAIL";
              SetParameterValue("@VOUCHER_PROMO_URE_DETAIL", _unr_detail);
              AddCurrency("BALANCE", _balance_row);
              break;
        }

        // Filled after the switch because the name and footer placeholders only exist once the row
        // text has been stored.
        AddString ("PROMO_NAME", (String) _row["ACP_PROMO_NAME"]);
        if (_footer != DBNull.Value && _footer.ToString().Trim() != "") {
          AddMultipleLineString ("PROMO_FOOTER", _footer.ToString());
        }
        // Clears the tax placeholders, so a row without taxes leaves no placeholder text and the
        // next row's taxes start fresh.
        SetParameterValue ("@VOUCHER_PROMO_TAX", "");
        SetParameterValue ("@VOUCHER_PROMO_STATE_TAX", "");
        SetParameterValue ("@VOUCHER_PROMO_FEDERAL_TAX", "");
      }

      // Closes every detail chain and tax placeholder after the last row, so the trailing
      // placeholder names are removed; this also covers a table with no positive balances.
      SetParameterValue ("@VOUCHER_PROMO_NR_DETAIL", "");
      SetParameterValue ("@VOUCHER_PROMO_UNR_DETAIL", "");
      SetParameterValue ("@VOUCHER_PROMO_RE_DETAIL", "");
      SetParameterValue("@VOUCHER_PROMO_URE_DETAIL", "");
      SetParameterValue ("@VOUCHER_PROMO_PT_DETAIL", "");
      SetParameterValue("@VOUCHER_PROMO_TAX", "");
      SetParameterValue("@VOUCHER_PROMO_STATE_TAX", "");
      SetParameterValue("@VOUCHER_PROMO_FEDERAL_TAX", "");
      
     // Not redeemable balances
      if (_balance.Balance.TotalNotRedeemable > 0) {
        
        // The heading is built only for a positive sum, and its text is blank unless SingleTicket
        // is set. The total line follows a horizontal rule, and the amount is written after the
        // row text is stored.
        _unr_detail = NewRow ("@NAME_STR", "", false);
        SetParameterValue ("@VOUCHER_PROMO_NR_STRING", _unr_detail);
        AddString ("NAME_STR", (SingleTicket ? Resource.String ("STR_VOUCHER_NR_PROMO_LOST") : ""));
        _unr_detail = LineTotal ();
        _unr_detail = _unr_detail + NewRow ("@TOTAL_STR", "@BALANCE", true);
        _unr_detail = _unr_detail + NewRow ("&nbsp;", "", false);
        SetParameterValue ("@VOUCHER_PROMO_NR_TOTAL", _unr_detail);
        AddString ("TOTAL_STR", "Total");
        AddCurrency ("BALANCE", (Currency)_balance.Balance.TotalNotRedeemable);

      } else {

        SetParameterValue ("@VOUCHER_PROMO_NR_TOTAL", "");
        SetParameterValue ("@VOUCHER_PROMO_NR_STRING", "");
      }

      // Not redeemable balances
      if (_total_unr.SqlMoney > 0)
      {

          // The UNR section prints only a heading and a blank spacer row, with no total line.
          _unr_detail = NewRow("@NAME_STR", "", false);
          SetParameterValue("@VOUCHER_PROMO_UNR_STRING", _unr_detail);
          AddString("NAME_STR", (SingleTicket ? Resource.String("STR_VOUCHER_UNR_PROMO_LOST") : ""));
          _unr_detail = NewRow("&nbsp;", "", false);
          SetParameterValue("@VOUCHER_PROMO_UNR_TOTAL", _unr_detail);

      }
      else
      {

          SetParameterValue("@VOUCHER_PROMO_UNR_TOTAL", "");
          SetParameterValue("@VOUCHER_PROMO_UNR_STRING", "");
      }

      // Redeemable
      if (_balance.Balance.Redeemable > 0) {

        // The redeemable total uses only the sum of REDEEMABLE rows.
        _unr_detail = NewRow ("@NAME_STR", "", false);
        SetParameterValue ("@VOUCHER_PROMO_RE_STRING", _unr_detail);
        AddString ("NAME_STR", (SingleTicket ? Resource.String ("STR_VOUCHER_RE_PROMO_LOST") : ""));
        _unr_detail = LineTotal ();
        _unr_detail = _unr_detail + NewRow ("@TOTAL_STR", "@BALANCE", true);
        _unr_detail = _unr_detail + NewRow ("&nbsp;", "", false);
        SetParameterValue ("@VOUCHER_PROMO_RE_TOTAL", _unr_detail);
        AddString ("TOTAL_STR", "Total");
        AddCurrency ("BALANCE", (Currency)_balance.Balance.Redeemable);

      } else {
        SetParameterValue ("@VOUCHER_PROMO_RE_STRING", "");
        SetParameterValue ("@VOUCHER_PROMO_RE_TOTAL", "");
      }

      // Redeemable in kind balances
      if (_total_ure.SqlMoney > 0)
      {

          _unr_detail = NewRow("@NAME_STR", "", false);
          SetParameterValue("@VOUCHER_PROMO_URE_STRING", _unr_detail);
          AddString("NAME_STR", (SingleTicket ? Resource.String("STR_VOUCHER_URE_PROMO_LOST") : ""));
          _unr_detail = LineTotal();
          _unr_detail = _unr_detail + NewRow("@TOTAL_STR", "@BALANCE", true);
          _unr_detail = _unr_detail + NewRow("&nbsp;", "", false);
          SetParameterValue("@VOUCHER_PROMO_URE_TOTAL", _unr_detail);
          AddString("TOTAL_STR", "Total");
          // The in-kind redeemable total is written as text with the UNR label, like the in-kind
          // amounts above, rather than through AddCurrency.
          SetParameterValue("@BALANCE", _total_ure.ToString(false) + " " + Misc.ReadGeneralParams("CashDesk.Draw", "Voucher.UNRLabel"));
      }
      else
      {

          SetParameterValue("@VOUCHER_PROMO_URE_TOTAL", "");
          SetParameterValue("@VOUCHER_PROMO_URE_STRING", "");
      }

      // Points
      if (_balance.Points > 0) {

        // The points total is built the same way as the currency sections, but the amount is
        // written through AddPoint.
        _unr_detail = NewRow ("@NAME_STR", "", false);
        SetParameterValue ("@VOUCHER_PROMO_PT_STRING", _unr_detail);
        AddString ("NAME_STR", (SingleTicket ? Resource.String ("STR_VOUCHER_PT_PROMO_LOST") : ""));
        _unr_detail = LineTotal ();
        _unr_detail = _unr_detail + NewRow ("@TOTAL_STR", "@BALANCE", true);
        _unr_detail = _unr_detail + NewRow ("&nbsp;", "", false);
        SetParameterValue ("@VOUCHER_PROMO_PT_TOTAL", _unr_detail);
        AddString ("TOTAL_STR", "Total");
        AddPoint ("BALANCE", (Points)_balance.Points);

      }else {
        SetParameterValue ("@VOUCHER_PROMO_PT_TOTAL", "");
        SetParameterValue ("@VOUCHER_PROMO_PT_STRING", "");
      }
      
      // The signature block is set last and does not depend on the promotion rows.
      SetSignatures ();
    }
    #endregion

    #region " Private Methods "

    private String NewRow (String NameKey, String NameValue, Boolean IsPromo) {
      String _str;

      // Builds one three-column table row: the name cell spans two columns at 65% width and the
      // value cell is right aligned at 35%. Promotion names get a trailing colon, while other
      // names are bold. For example, NewRow("@PROMO_NAME", "@BALANCE", true) gives the cells
      // "@PROMO_NAME:" and "@BALANCE".
      _str = "<tr>" +
               "<td align=\"left\" width=\"65%\" colspan=\"2\"> " + (IsPromo ? "" : "<b>") + NameKey + (IsPromo ? ":" : "</b>") + "</td>" +
               "<td align=\"right\" width=\"35%\">" + NameValue +"</td>" +
             "</tr>";
      return _str;
    } // NewRow

    private String NewPromoDetailRow (String PromoDetail) {
      String _str;

      // Builds a full-width italic row for a promotion description; the text is inserted as given,
      // without HTML encoding.
      _str = "<tr>" +
              "<td colspan=\"2\" align=\"left\" width=\"100%\"><i>" + PromoDetail + "</i></td>" +
             "</tr>";
      return _str;
    } // NewPromoDetailRow

    private String NewFooterRow () {
      String _str;

      // Surrounds a small italic @PROMO_FOOTER cell with blank spacer rows; the constructor fills
      // that placeholder for each row with AddMultipleLineString.
      _str = NewRow ("&nbsp;", "", false) +
             "<tr>" +
                "<td colspan=\"2\" align=\"left\" width=\"100%\">" + 
                  "<font size=\"1\">" +
                    "<i>@PROMO_FOOTER</i>" +
                  "</font>" + 
                "</td>" +
              "</tr>" +
             NewRow ("&nbsp;", "", false);

      return _str;
    } // NewFooterRow

    private String LineTotal () {
      String _str;

      // Spans three columns so the rule covers both the two-column name cell and the value cell of
      // NewRow rows.
      _str = "<tr>" +
               "<td colspan=\"3\">" +
                 "<hr noshade size=\"1\">" +
               "</td>" +
             "</tr>";
      return _str;
    } // LineTotal

    private void SetSignatures () {
      String _signatures;

      // Adds the client signature caption, two blank rows of space for signing and a thick closing
      // rule.
      _signatures = "<center>" + "<b>" + Resource.String ("STR_VOUCHER_CLIENT_SIGN") + "</b>" + "</center>" +
                  "<br />" +
                  "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">" +
                    "<tr>" +
                    "<td>&nbsp;</td>" +
                    "</tr>" +
                    "<tr>" +
                    "<td>&nbsp;</td>" +
                  "</tr>" +
                 "</table>" +
                 "<hr noshade size=\"4\">";

      SetParameterValue ("@VOUCHER_PROMO_SIGNATURES", _signatures);
    } //SetSignatures

    // PURPOSE: Create a new indented row for a tax
    //
    //  PARAMS:
    //      - NameKey: Concept Name
    //      - NameValue: Concept Amount
    //      - IsPromo indicator
    //      - WithTab indicator
    //
    // RETURNS:
    //      html row
    //
    private String NewRowTax(String NameKey, String NameValue, Boolean IsPromo, Boolean WithTab)
    {
      String _str;
      _str = "";
      if (!WithTab)
      {
          NewRow(NameKey, NameValue, IsPromo);
      }

      // Indents the tax name with an empty 5% cell, so 5 + 60 + 35 keeps the full width that
      // NewRow rows use.
      _str = "<tr>" +
               "<td align=\"right\" width=\"5%\">" +
               "</td>" +
               "<td align=\"left\" width=\"60%\">" +
               (IsPromo ? "" : "<b>") + 
               NameKey + (IsPromo ? ":" : "</b>") + "</td>" +
               "<td align=\"right\" width=\"35%\">" +
               NameValue+
               "</td>" +
             "</tr>";
      return _str;
    } // NewRowTax

      // PURPOSE: Add Prize Taxes to Voucher
      //
      //  PARAMS:
      //      - Promo: DataRow
    private void AddPromotionTaxes(DataRow Promo)
    {
        String _str = String.Empty;
        
        int _sign = 1;

        // Checks the prize tax columns ACP_PRIZE_TAX1 to ACP_PRIZE_TAX3. A tax line is added only
        // when its column is non-null and the matching Tax.OnPrizeInKind.n.Pct parameter is
        // non-zero.
        for (int i = 1; i <= 3; i++)
        {
            if(Promo["ACP_PRIZE_TAX" + i] != DBNull.Value && GeneralParam.GetDecimal("Cashier", "Tax.OnPrizeInKind." + i + ".Pct", 0) != 0)
            {
                // Each tax line ends with @VOUCHER_PROMO_TAX, so the next tax is chained after it;
                // the empty assignment after the loop closes the chain.
                _str = NewRowTax("@PROMO_TAX","@TAX_VALUE", true, true);
                _str = _str + "@VOUCHER_PROMO_TAX";
                SetParameterValue("@VOUCHER_PROMO_TAX", _str);
                SetParameterValue("@PROMO_TAX", Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind." + i + ".Name"));
                if(GeneralParam.GetBoolean("Cashier", "Tax.OnPrizeInKind.SetNegative", false))
                {
                    _sign = -1;
                }
                // For example, a tax column of 12.50 with SetNegative true is printed as -12.50.
                // The column must hold a Decimal for the unboxing to succeed.
                AddCurrency("TAX_VALUE", (Currency)((Decimal)Promo["ACP_PRIZE_TAX" + i] * _sign));
            }
        }
        SetParameterValue("@VOUCHER_PROMO_TAX", "");
    }// AddPromotionTaxes

    #endregion
  }
}
