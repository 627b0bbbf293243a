/*
 * Builds the HTML for a cash-desk or gaming-table draw voucher. The full constructor loads the
 * "VoucherCashierDraw" template, picks a sequence and a voucher type, and fills the label
 * placeholders through LoadVoucherResources. It then replaces the @VOUCHER_DRAW_INFO marker: in
 * print mode with the draw details from AddCashDeskInfo, otherwise with a notice that the draw
 * will be run. The short constructor loads no template and keeps only the AddCashDeskInfo
 * fragment. AddCashDeskInfo builds its rows with AddHtmlRowLine, appends the bet and result
 * numbers from AddStringNumbers, and stores the prize amount it shows in CV_M01_BASE through
 * SetValue.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using System.Collections.Generic;
using WELVOLIA.Common.PrintCommon;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Fills in the template, placeholders, SetValue values and VoucherHTML held by the shared
  /// voucher base class.
  /// </summary>
  public class VoucherDrawCashDesk : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Create a new voucher for cash desk draw
    /// </summary>
    public VoucherDrawCashDesk(String[] VoucherAccountInfo
                               , Result CashierDrawResult
                               , Int64 OperationId
                               , Boolean ComplementaryVoucher
                               , OperationCode OperationCode
                               , PrintMode Mode
                               , ENUM_DRAW_CONFIGURATION CashDeskId
                               , SqlTransaction SQLTransaction)
                            : base(OperationId, Mode, OperationCode, SQLTransaction)
    {
      // voucher resources
      LoadVoucher("VoucherCashierDraw");
   
      // The default sequence is replaced when Winpot new-series voucher mode is on, so vouchers in
      // that mode are numbered from their own sequence.
      VoucherSequenceId = SequenceId.VoucherCashierDraw;
      if (WELVOLIA.CommonA.Misc.IsVoucherModeWinpotNewSeries())
      {
        VoucherSequenceId = SequenceId.VoucherWinpotCashDeskDraw;
      }

      // CV_TYPE records whether this is the normal draw voucher or its complementary one. The same
      // flag later picks the title and which HTML block AddCashDeskInfo builds.
      if (!ComplementaryVoucher)
      {
        SetValue("CV_TYPE", (int)VoucherTypes.CashDeskDraw);
      }
      else
      {
        SetValue("CV_TYPE", (int)VoucherTypes.CashDeskDrawComplementary);
      }

      // Labels are loaded before the marker is replaced. LoadVoucherGeneralData runs last, only
      // after @VOUCHER_DRAW_INFO has been replaced in either branch.
      LoadVoucherResources(VoucherAccountInfo, ComplementaryVoucher, OperationCode);

      // Only PrintMode.Print shows the real draw outcome. Any other mode shows a bold, centred
      // notice that the draw will be run, so no prize, tax or number rows appear.
      if (Mode == PrintMode.Print)
      {
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_DRAW_INFO", AddCashDeskInfo(CashierDrawResult, ComplementaryVoucher, CashDeskId));
      } 
      else 
      {
        String cashDeskVoucher = String.Empty;
        cashDeskVoucher += "</BR>";
        cashDeskVoucher += "<div style=\"font: bold 14px arial; text-align:center\">";
        cashDeskVoucher += Resource.String("STR_VOUCHER_CASHIER_DRAW_WILL_BE_RUN");
        cashDeskVoucher += "</BR></BR>";
        cashDeskVoucher += "<hr noshade size=\"4\">";
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_DRAW_INFO", cashDeskVoucher);
      }


      // set voucher general data      
      LoadVoucherGeneralData(true, false);

    } // VoucherDrawCashDesk


    /// <summary>
    /// Only generate HTML Voucher.
    /// </summary>
    public VoucherDrawCashDesk(Result CashDeskDrawResult, Boolean ComplementaryVoucher, ENUM_DRAW_CONFIGURATION CashDeskId)
    {
      // Used when only the draw fragment is needed. No template is loaded, so VoucherHTML holds
      // just the AddCashDeskInfo output, though that method still calls SetValue for CV_M01_BASE.
      VoucherHTML = AddCashDeskInfo(CashDeskDrawResult, ComplementaryVoucher, CashDeskId);
    }

    /// <summary>
    /// Load voucher resources
    /// </summary>
    private void LoadVoucherResources(String[] VoucherAccountInfo, Boolean ComplementaryVoucher, OperationCode OperationCode)
     
    {
      String _str_aux;

      // Cashier Gaming Hall Draw - TITLE
      String _title;
      // The title configuration comes from the operation code, not from a CashDeskId argument.
      // GAMING_TABLE_CASH_DESK_DRAW selects Tables, and every other code selects CashDesk.
      Int16 _cash_desk_id = Convert.ToInt16(ENUM_DRAW_CONFIGURATION.CashDesk);
      if(OperationCode == OperationCode.GAMING_TABLE_CASH_DESK_DRAW)
        _cash_desk_id = Convert.ToInt16(ENUM_DRAW_CONFIGURATION.Tables);

      // For the same configuration, the complementary flag picks the complementary title over the
      // normal one.
      if (ComplementaryVoucher) 
        _title = CashDeskDrawBusinessLogic.GetCashDeskDrawVoucherComplementaryTitle(_cash_desk_id);
      else
        _title = CashDeskDrawBusinessLogic.GetCashDeskDrawVoucherTitle(_cash_desk_id);

      AddString("STR_VOUCHER_CAHIER_DRAW_TITLE", _title);

      // Each label is read from resources and gets a trailing colon, so a resource text "Site" is
      // stored as "Site:".
      _str_aux = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _str_aux);

      _str_aux = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_aux);

      _str_aux = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _str_aux);

      _str_aux = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_aux);

      // The account info array goes into one multi-line placeholder, one entry per line, in array
      // order.
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      _str_aux = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _str_aux);

    } // LoadVoucherResources


    /// <summary>
    /// Add HTML info of cash desk in voucher
    /// </summary>
    /// <returns>HTML String</returns>
    public String AddCashDeskInfo(Result CashDeskDrawResult, Boolean ComplementaryVoucher, ENUM_DRAW_CONFIGURATION CashDeskId)
    {
      String _html;
      Int32 _tax_prize_mult;
      Currency _aux;
      Int16 _cash_desk_id;

      // CashDeskId is converted to its number once. That number picks the general-parameter group
      // ("CashDesk.Draw" plus the GetCashDeskPostfij result) used for labels, and the prize mode
      // read below.
      _cash_desk_id = Convert.ToInt16(CashDeskId);

      _html = String.Empty;

      // Print Complementary voucher or Prize voucher?
      if (ComplementaryVoucher)
      {
        _html += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\"><td>";

        // In the complementary block the amount is 0 for a winner. For a non-winner it is
        // m_nr_awarded plus m_re_awarded, so a losing result with 10.00 and 5.00 shows 15.00.
        _aux = CashDeskDrawResult.m_is_winner ? 0 : (decimal)CashDeskDrawResult.m_nr_awarded + (decimal)CashDeskDrawResult.m_re_awarded;

        _html += "<td align='left' width='50%'>" 
                + Misc.ReadGeneralParams("CashDesk.Draw" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(Convert.ToInt16(_cash_desk_id)), "Voucher.LoserPrizeLabel") + "</td>";
        // Formatted with "N2" (two decimals with group separators), unlike the Currency ToString
        // calls in the prize block.
        _html += "<td align='right' width='50%'>" + _aux.ToString("N2") + "</td>"; 
        
        // CV_M01_BASE gets the same amount printed in the row above.
        SetValue("CV_M01_BASE", _aux);

        _html += "</table><hr noshade size=\"4\"></tr></td>";
        
      }
      else
      {
        // Prize voucher order: draw number row, optional bet row, prize row, enabled cash tax
        // rows, service charge, in-kind tax rows, optional total, then the numbers section.
        _html += "<div style=\"font: normal 14px arial\">";
        _html += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" style=\"font: normal 14px arial\">";
        _html += "<tr>";
        _html += "<td align=\"left\"  width=\"65%\">";
        _html += Resource.String("STR_VOUCHER_CASHIER_DRAW_NUMBER") + ": " + CashDeskDrawResult.m_draw_id.ToString();
        _html += "</td>";
        _html += "<td align=\"right\" width=\"35%\">";
        _html += "</td>";
        _html += "</tr>";
        
        // HTML CASHDESK and TABLE GAMES VOUCHER
        
        if (CashDeskDrawResult.m_participation_amount > 0)
        {
          // The bet row appears only when the participation amount is above zero; zero or negative
          // amounts leave it out.
          _aux = CashDeskDrawResult.m_participation_amount;
          _html += AddHtmlRowLine(Resource.String("STR_VOUCHER_CASHIER_DRAW_BET") + ": ", _aux.ToString(false));
        }

        // A winner's amount starts as awarded nr plus re; a non-winner's is 0.
        _aux = CashDeskDrawResult.m_is_winner ? (decimal)CashDeskDrawResult.m_nr_awarded + (decimal)CashDeskDrawResult.m_re_awarded : 0; 
        // For a NextAwardedPrizePrinted prize in TaxInclusive mode, a winner's amount is replaced
        // by m_re_gross. All three conditions must hold; otherwise the sum from above stays.
        if (CashDeskDrawResult.m_prize_category.m_prize_type == Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.NextAwardedPrizePrinted)
        {
          if (CashDeskDrawBusinessLogic.GetPrizeMode(_cash_desk_id) == PrizeMode.TaxInclusive)
          {
            if (CashDeskDrawResult.m_is_winner)
            {
              _aux = CashDeskDrawResult.m_re_gross;
            }
          }
        }


        // For the two UNR prize types, the configured UNR label is appended after the amount.
        // Other types print the amount alone, using the default Currency format.
        if (CashDeskDrawResult.m_prize_category.m_prize_type == Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.UNRPrize ||
          CashDeskDrawResult.m_prize_category.m_prize_type == Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.UNRSplitPrize)
        {
          _html += AddHtmlRowLine(Misc.ReadGeneralParams("CashDesk.Draw" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(Convert.ToInt16(_cash_desk_id)), "Voucher.WinnerPrizeLabel") + ": "
                                , _aux.ToString(false) + " " + Misc.ReadGeneralParams("CashDesk.Draw" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(Convert.ToInt16(_cash_desk_id)), "Voucher.UNRLabel"));

        }
        else
        {
          _html += AddHtmlRowLine(Misc.ReadGeneralParams("CashDesk.Draw" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(Convert.ToInt16(_cash_desk_id)), "Voucher.WinnerPrizeLabel") + ": "
                                , _aux.ToString());
        }

        // Set after any gross replacement, so CV_M01_BASE matches the printed prize row.
        SetValue("CV_M01_BASE", _aux);

        // With multiplier 1, taxes and service charge print as stored. The Cashier
        // Tax.OnPrizeInKind.SetNegative parameter switches it to -1, so a tax of 12.50 prints as
        // -12.50.
        _tax_prize_mult = 1;
        
        if (GeneralParam.GetBoolean("Cashier", "Tax.OnPrizeInKind.SetNegative", false))
        {
          _tax_prize_mult = -1;
        }

        // Each of the three cash-prize taxes prints only when it is enabled, under its own
        // TaxName, with the sign multiplier applied.
        if (CashDeskDrawResult.CashPrizeMode.Tax1.TaxEnabled)
        {
          _html += AddHtmlRowLine(CashDeskDrawResult.CashPrizeMode.Tax1.TaxName + ": ", (CashDeskDrawResult.CashPrizeMode.Tax1.TaxAmount * _tax_prize_mult).ToString(true));
        }
        if (CashDeskDrawResult.CashPrizeMode.Tax2.TaxEnabled)
        {
          _html += AddHtmlRowLine(CashDeskDrawResult.CashPrizeMode.Tax2.TaxName + ": ", (CashDeskDrawResult.CashPrizeMode.Tax2.TaxAmount * _tax_prize_mult).ToString(true));
        }
        if (CashDeskDrawResult.CashPrizeMode.Tax3.TaxEnabled)
        {
          _html += AddHtmlRowLine(CashDeskDrawResult.CashPrizeMode.Tax3.TaxName + ": ", (CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount * _tax_prize_mult).ToString(true));
        }

        // The service charge row appears only when the charge is non-zero. The product is cast to
        // Currency before formatting.
        if (CashDeskDrawResult.CashPrizeMode.ServiceCharge != 0)
        {
          _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier.ServiceCharge", "Text") + ": ", ((Currency)(CashDeskDrawResult.CashPrizeMode.ServiceCharge * _tax_prize_mult)).ToString(true));
        }


        // UNRPrize shows the m_unr_tax amounts and UNRSplitPrize shows the m_ure_tax amounts. Each
        // row appears only when non-zero and is labelled with the in-kind tax names from general
        // params. Because the types differ, at most one of the two sets prints.
        if (CashDeskDrawResult.m_prize_category.m_prize_type == Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.UNRPrize)
        {
          if ((Decimal)CashDeskDrawResult.m_unr_tax1 != 0)
          {
            _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.1.Name") + ": ", (CashDeskDrawResult.m_unr_tax1 * _tax_prize_mult).ToString());
          }

          if ((Decimal)CashDeskDrawResult.m_unr_tax2 != 0)
          {
            _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.2.Name") + ": ", (CashDeskDrawResult.m_unr_tax2 * _tax_prize_mult).ToString());
          }

          if ((Decimal)CashDeskDrawResult.m_unr_tax3 != 0)
          {
            _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.3.Name") + ": ", (CashDeskDrawResult.m_unr_tax3 * _tax_prize_mult).ToString());
          }
        }

        if (CashDeskDrawResult.m_prize_category.m_prize_type == Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.UNRSplitPrize)
        {
          if ((Decimal)CashDeskDrawResult.m_ure_tax1 != 0)
          {
            _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.1.Name") + ": ", (CashDeskDrawResult.m_ure_tax1 * _tax_prize_mult).ToString());
          }

          if ((Decimal)CashDeskDrawResult.m_ure_tax2 != 0)
          {
            _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.2.Name") + ": ", (CashDeskDrawResult.m_ure_tax2 * _tax_prize_mult).ToString());
          }

          if ((Decimal)CashDeskDrawResult.m_ure_tax3 != 0)
          {
            _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.3.Name") + ": ", (CashDeskDrawResult.m_ure_tax3 * _tax_prize_mult).ToString());
          }
        }
        _html += "</table>";

        // The total block appears only in TV voucher mode, for a cash prize and a winner. It
        // prints CashPrizeMode.NetPrize, which can differ from the prize row amount.
        if (WELVOLIA.CommonA.Misc.IsVoucherModeTV() && CashDeskDrawResult.IsCashPrize)
        {
          _aux = 0;
          if (CashDeskDrawResult.m_is_winner)
          {
            _aux = (Currency)CashDeskDrawResult.CashPrizeMode.NetPrize;
            _html += "<div style=\"font: bold 14px arial; text-align:center;\">";
            _html += "<hr noshade size=\"4\">";
            _html += Resource.String("STR_FRM_AMOUNT_TOTAL").ToUpper();
            _html += "</BR>";
            _html += _aux.ToString();
            _html += "</div>";
          }
        }

        _html += "<hr noshade size=\"4\">";
        

        // The numbers section follows the rule, inside the outer div opened at the start of this
        // block.
        _html += AddStringNumbers(CashDeskDrawResult.m_bet_numbers, CashDeskDrawResult.m_winning_combination);
        _html += "</div>";
      }

      return _html;

    } // AddCashDeskInfo

    /// <summary>
    /// Create de HMTL of the bet numbers and the result winning combination
    /// </summary>
    /// <param name="DrawNumbers"></param>
    /// <param name="DrawNumbersResult"></param>
    public String AddStringNumbers(List<Int32> DrawNumbers, List<Int32> DrawNumbersResult)
    {
      String _str;
     
      _str = string.Empty;
      // The fragment carries its own style block that defines the "numbers" class, so the digits
      // are styled even when the fragment is used without the template.
      _str += "<style type=\"text/css\">"; 
      _str += ".numbers {"
              + "          font: bold 17px/20px Helvetica, Verdana, Tahoma;";
      _str += "word-wrap: break-word;";
      _str += "text-align:center; "
           + "        }";    
      _str += "</style>";
      _str += " <div class=\"numbers\">";
      // An empty bet list produces an empty numbers div.
      for(int i = 0 ; i <= DrawNumbers.Count-1 ; i++)
      {
        if (i > 0)
        {
          _str += "&nbsp ";
        }
        // Each number is padded to two digits, so 7 prints as "07", and numbers are separated by
        // "&nbsp ".
        _str += DrawNumbers[i].ToString("00");  
      }
      _str += "</div>";
      
      // The results heading appears only when there is at least one winning number. The second
      // numbers div is still written, empty, when the list has none.
      if (DrawNumbersResult.Count > 0)
      {
        _str += Resource.String("STR_VOUCHER_CASHIER_DRAW_RESULTS");
      }
      _str += " <div class=\"numbers\">";

      for (int i = 0; i <= DrawNumbersResult.Count-1; i++)
      {
        if (i > 0)
        {
          _str += "&nbsp ";
        }
        _str += DrawNumbersResult[i].ToString("00");
      }
      _str += "</div>";

      _str += "<hr noshade size=\"4\">";
      return _str;
    }

    /// <summary>
    /// Add HTML row in voucher
    /// </summary>
    /// <param name="Concept"></param>
    /// <param name="Value"></param>
    public String AddHtmlRowLine(String Concept, String Value)
    {
      String _html;

      // Builds one two-cell row, label on the left and value on the right, at 50% each. The caller
      // must place it inside an open table, as AddCashDeskInfo does.
      _html = string.Empty + "<tr>";
      _html += "  <td align=\"left\"  width=\"50%\">";
      _html += Concept;
      _html += "  </td>";
      _html += "  <td align=\"right\"  width=\"50%\">";
      _html += Value;
      _html += "  </td>";
      _html += "</tr>";

      return _html;
    }

  } // class VoucherDrawCashDesk
}
