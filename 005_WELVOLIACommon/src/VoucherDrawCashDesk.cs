/*
 * Builds the HTML for a cash desk draw voucher from a draw Result. The full constructor loads the
 * "VoucherCashierDraw" template, picks the sequence and CV_TYPE, and fills the title and labels
 * through LoadVoucherResources. It then replaces the "@VOUCHER_DRAW_INFO" placeholder with either
 * the draw details or a notice that the draw will be run. The short constructor skips the template
 * and keeps only the draw-details fragment as VoucherHTML. AddCashDeskInfo builds those details
 * from AddHtmlRowLine rows and the AddStringNumbers lists, and records the prize it shows with
 * SetValue("CV_M01_BASE").
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.CashDesk.Draw;

namespace WELVOLIA.Common
{
  public  class VoucherDrawCashDesk : Voucher
    {
    /// <summary>
    /// Only Mode == PrintMode.Print renders CashierDrawResult; any other mode prints the
    /// will-be-run notice instead. ComplementaryVoucher steers CV_TYPE, the title and the layout of
    /// the details.
    /// </summary>
    public VoucherDrawCashDesk(string[] VoucherAccountInfo
                               , Result CashierDrawResult
                               , Int64 OperationId
                               , Boolean ComplementaryVoucher
                               , OperationCode OperationCode
                               , PrintMode Mode
                               , CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION CashDeskId
                               , SqlTransaction SQLTransaction)
      : base(Mode, OperationCode, SQLTransaction)
    {
      
      // Load voucher from resources                 
      LoadVoucher("VoucherCashierDraw");

      // VouchersSplitA is the default sequence, replaced by SC when
      // Misc.IsVoucherModeWinpotNewSeries() is true.
      VoucherSequenceId = SequenceId.VouchersSplitA;
      if (Misc.IsVoucherModeWinpotNewSeries())
      {
        VoucherSequenceId = SequenceId.SC;
      }

      if (!ComplementaryVoucher)
      {
        SetValue("CV_TYPE", 6);   // "the code of this transaction as a  Daily Drawing"   
      }
      else
      {
        SetValue("CV_TYPE", 19); // complementary
      }

      // Voucher Account Information
      LoadVoucherResources(VoucherAccountInfo, ComplementaryVoucher, OperationCode);

      if (Mode == PrintMode.Print)
      {
        // Cashier info
        VoucherHTML = VoucherHTML.Replace("@VOUCHER_DRAW_INFO", AddCashDeskInfo(CashierDrawResult, ComplementaryVoucher, CashDeskId));
      }
      else
      {
        String _voucher_draw_info;

        // The notice goes where the draw details would otherwise go: a line break, a bold centred
        // block with the localized will-be-run text, two breaks and a thick rule.
        _voucher_draw_info = string.Empty;
        _voucher_draw_info += "</BR>";
        _voucher_draw_info += "<div style=\"font: bold 14px arial; text-align:center\">";
        _voucher_draw_info += Resource.String("STR_VOUCHER_CASHIER_DRAW_WILL_BE_RUN");
        _voucher_draw_info += "</BR></BR>";
        _voucher_draw_info += "<hr noshade size=\"4\">";

        VoucherHTML = VoucherHTML.Replace("@VOUCHER_DRAW_INFO", _voucher_draw_info);
      }

      LoadVoucherGeneralData(true);

    }
  
    /// <summary>
    /// Calls the base class's parameterless constructor and loads no template, so VoucherHTML holds
    /// only the AddCashDeskInfo fragment. CV_TYPE, the sequence and the labels are not set here,
    /// but CV_M01_BASE still is, inside AddCashDeskInfo.
    /// </summary>
    public VoucherDrawCashDesk(  Result CashDeskDrawResult
                               , Boolean ComplementaryVoucher
                               , CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION CashDeskId)
    {
     
        //Cashier info
        VoucherHTML = AddCashDeskInfo(CashDeskDrawResult, ComplementaryVoucher, CashDeskId);     

    }


    /// <summary>
    /// Titles come from draw configuration DRAW_00, or from DRAW_01 only for
    /// CHIPS_SALE_WITH_RECHARGE, using the complementary or regular title for that draw. Each other
    /// label is the localized resource with ":" appended, stored under the same key.
    /// </summary>
    private void LoadVoucherResources(String[] VoucherAccountInfo, Boolean ComplementaryVoucher, OperationCode OperationCode)
    {
      String _str_number;
      String _label;

      short _cashdesk_draw_id  = Convert.ToInt16(CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_00);

      if (OperationCode == OperationCode.CHIPS_SALE_WITH_RECHARGE)
      {
        _cashdesk_draw_id = Convert.ToInt16(CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION.DRAW_01);
      }

      if (ComplementaryVoucher)
      {
        _label = CashDeskDrawBusinessLogic.GetCashDeskDrawVoucherComplementaryTitle(_cashdesk_draw_id);
      }
      else
      {
        _label = CashDeskDrawBusinessLogic.GetCashDeskDrawVoucherTitle(_cashdesk_draw_id);
      }

      AddString("STR_VOUCHER_CAHIER_DRAW_TITLE", _label);

      _str_number = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _str_number);

      _str_number = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_number);

      _str_number = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _str_number);

      _str_number = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_number);

      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      _str_number = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _str_number);
    }

    /// <summary>
    /// Returns one of two layouts: a single loser-prize row for a complementary voucher, or the
    /// full result otherwise (draw number, bet, prize, taxes, optional total and numbers). Both
    /// branches store the amount they show in CV_M01_BASE.
    /// </summary>
    public string AddCashDeskInfo(Result   CashDeskDrawResult
                                , Boolean  ComplementaryVoucher
                                , CashDeskDrawBusinessLogic.ENUM_DRAW_CONFIGURATION CashDeskId)
   {

      String        _html;
      Currency      _amount;
      // Multiplier for every tax and service charge row. It stays 1, or becomes -1 when the
      // Cashier "Tax.OnPrizeInKind.SetNegative" param is true (default false), which makes those
      // rows print as negatives.
      Int32         _sign_nr4 = 1; // used when NR4 is set negative

        _html = string.Empty;
        if (ComplementaryVoucher)
        {

          _html += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\">" +
                   "<td>";

          // The ternary binds looser than +, so a winner gets 0 and a loser gets m_nr_awarded +
          // m_re_awarded. For example, a loser awarded 5.00 and 2.50 shows 7.50.
          _amount = CashDeskDrawResult.m_is_winner ? 0 : (Decimal)CashDeskDrawResult.m_nr_awarded + (Decimal)CashDeskDrawResult.m_re_awarded;

          // The label comes from the general param group "CashDesk.Draw" plus the postfix for
          // CashDeskId, under key "Voucher.LoserPrizeLabel"; the amount is formatted with "N2".
          _html += "<td align='left' width='50%'>" + Misc.ReadGeneralParams("CashDesk.Draw" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(Convert.ToInt16(CashDeskId)), "Voucher.LoserPrizeLabel") + "</td>";

          _html += "<td align='right' width='50%'>" + _amount.ToString("N2") + "</td>";

          SetValue("CV_M01_BASE", _amount);

          _html += "</table>" +
                   "<hr noshade size=\"4\">" +
                   "</tr>" +
                   "</td>";
        }
        else
        {

          _html += "<div style=\"font: normal 14px arial\">";

          _html +=        "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" style=\"font: normal 14px arial\">";
          _html +=          "<tr>";
          _html +=            "<td align=\"left\"  width=\"65%\">";
          _html +=               Resource.String("STR_VOUCHER_CASHIER_DRAW_NUMBER") + ": " + CashDeskDrawResult.m_draw_id;
          _html +=            "</td>";
          _html +=            "<td align=\"right\" width=\"35%\">";
          _html +=            "</td>";
          _html +=          "</tr>";


          // The bet row appears only for a positive participation amount.
          if (CashDeskDrawResult.m_participation_amount > 0)
          {
            _amount = CashDeskDrawResult.m_participation_amount;
            _html += AddHtmlRowLine(Resource.String("STR_VOUCHER_CASHIER_DRAW_BET") + ": ", _amount.ToString(false));
          }

          // This is the reverse of the complementary rule: a winner shows m_nr_awarded +
          // m_re_awarded, and a loser shows 0.
          _amount = CashDeskDrawResult.m_is_winner ? (Decimal)CashDeskDrawResult.m_nr_awarded + (Decimal)CashDeskDrawResult.m_re_awarded : 0;

          // For a winning redeemable prize when the draw's prize mode is CashPrize, m_re_gross
          // replaces the summed award.
          if (CashDeskDrawResult.m_prize_category.m_prize_type == PrizeType.Redeemable
              && CashDeskDrawBusinessLogic.GetPrizeMode((short)CashDeskId) == CashDeskDrawBusinessLogic.PrizeMode.CashPrize
              && CashDeskDrawResult.m_is_winner)
          {
            _amount = CashDeskDrawResult.m_re_gross;
          }

          // UNR and ReInKind prizes print the amount with ToString(false) followed by the
          // configured "Voucher.UNRLabel". All other prize types use amount.ToString().
          if (CashDeskDrawResult.m_prize_category.m_prize_type == PrizeType.UNR 
            || CashDeskDrawResult.m_prize_category.m_prize_type == PrizeType.ReInKind)
          {
            _html += AddHtmlRowLine(Misc.ReadGeneralParams("CashDesk.Draw" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(Convert.ToInt16(CashDeskId)), "Voucher.WinnerPrizeLabel") + ": ", _amount.ToString(false) + " " + Misc.ReadGeneralParams("CashDesk.Draw" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(Convert.ToInt16(CashDeskId)), "Voucher.UNRLabel"));
          }
          else
          {
            _html += AddHtmlRowLine(Misc.ReadGeneralParams("CashDesk.Draw" + CashDeskDrawBusinessLogic.GetCashDeskPostfij(Convert.ToInt16(CashDeskId)), "Voucher.WinnerPrizeLabel") + ": ", _amount.ToString());
          }

          // The amount is stored before the tax rows and the TV total, so CV_M01_BASE keeps this
          // figure even when the total below shows NetPrize.
          SetValue("CV_M01_BASE", _amount);

		  if (GeneralParam.GetBoolean("Cashier", "Tax.OnPrizeInKind.SetNegative", false))
			_sign_nr4 = -1;

          // Each of the three cash prize taxes gets a row only when it is enabled, labelled with
          // its TaxName and multiplied by _sign_nr4.
          if (CashDeskDrawResult.CashPrizeMode.Tax1.TaxEnabled)
              _html += AddHtmlRowLine(CashDeskDrawResult.CashPrizeMode.Tax1.TaxName + ": ", (CashDeskDrawResult.CashPrizeMode.Tax1.TaxAmount * _sign_nr4).ToString(true));
          if (CashDeskDrawResult.CashPrizeMode.Tax2.TaxEnabled)
              _html += AddHtmlRowLine(CashDeskDrawResult.CashPrizeMode.Tax2.TaxName + ": ", (CashDeskDrawResult.CashPrizeMode.Tax2.TaxAmount * _sign_nr4).ToString(true));
          if (CashDeskDrawResult.CashPrizeMode.Tax3.TaxEnabled)
              _html += AddHtmlRowLine(CashDeskDrawResult.CashPrizeMode.Tax3.TaxName + ": ", (CashDeskDrawResult.CashPrizeMode.Tax3.TaxAmount * _sign_nr4).ToString(true));

          if (CashDeskDrawResult.CashPrizeMode.ServiceCharge != 0)
          {
            _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier.ServiceCharge", "Text") + ": ", ((Currency)(CashDeskDrawResult.CashPrizeMode.ServiceCharge * _sign_nr4)).ToString(true));
          }

          // For in-kind taxes, UNR prizes read m_unr_tax1..3 and ReInKind prizes read
          // m_ure_tax1..3. Both share the "Tax.OnPrizeInKind.N.Name" labels, skip zero values and
          // apply _sign_nr4.
          if (CashDeskDrawResult.m_prize_category.m_prize_type == PrizeType.UNR)
          {
            if (CashDeskDrawResult.m_unr_tax1 != 0)
            {
              _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.1.Name") + ": ", (CashDeskDrawResult.m_unr_tax1 * _sign_nr4).ToString());
            }

            if (CashDeskDrawResult.m_unr_tax2 != 0)
            {
              _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.2.Name") + ": ", (CashDeskDrawResult.m_unr_tax2 * _sign_nr4).ToString());
            }

            if (CashDeskDrawResult.m_unr_tax3 != 0)
            {
              _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.3.Name") + ": ", (CashDeskDrawResult.m_unr_tax3 * _sign_nr4).ToString());
            }
          }

          if (CashDeskDrawResult.m_prize_category.m_prize_type == PrizeType.ReInKind)
          {
            if (CashDeskDrawResult.m_ure_tax1 != 0)
            {
              _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.1.Name") + ": ", (CashDeskDrawResult.m_ure_tax1 * _sign_nr4).ToString());
            }

            if (CashDeskDrawResult.m_ure_tax2 != 0)
            {
              _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.2.Name") + ": ", (CashDeskDrawResult.m_ure_tax2 * _sign_nr4).ToString());
            }

            if (CashDeskDrawResult.m_ure_tax3 != 0)
            {
              _html += AddHtmlRowLine(Misc.ReadGeneralParams("Cashier", "Tax.OnPrizeInKind.3.Name") + ": ", (CashDeskDrawResult.m_ure_tax3 * _sign_nr4).ToString());
            }
          }

          _html += "</table>";

          // exchange model
          if (Misc.IsVoucherModeTV() && (CashDeskDrawResult.IsCashPrize))
          {
            // Only winners get the bold total block, which shows NetPrize; for a loser nothing is
            // appended.
            _amount = 0;
            if (CashDeskDrawResult.m_is_winner)
            {
              _amount = CashDeskDrawResult.CashPrizeMode.NetPrize;

              _html += "<div style=\"font: bold 14px arial; text-align:center;\">";
              _html += "<hr noshade size=\"4\">";
              _html += Resource.String("STR_FRM_AMOUNT_TOTAL").ToUpper();
              _html += "</BR>";
              _html += _amount.ToString();
              _html += "</div>";
            }
          }
          _html += "<hr noshade size=\"4\">";
         
           _html += AddStringNumbers(CashDeskDrawResult.m_bet_numbers, CashDeskDrawResult.m_winning_combination);
           
           _html += "</div>";
        }

      return _html;
    }  
 
    /// <summary>
    /// Writes two centred ".numbers" blocks, first the bet numbers and then the drawn numbers. Each
    /// value is zero-padded to at least two digits and separated by "&amp;nbsp ", so [3, 17, 42]
    /// becomes "03&amp;nbsp 17&amp;nbsp 42". Both lists must be non-null.
    /// </summary>
    public string  AddStringNumbers(List<Int32> DrawNumbers
                                  , List<Int32> DrawNumbersResult)
    {
      String _html;

      _html = string.Empty;

      // Drawing numbers
      _html += "<style type=\"text/css\">";
      _html += ".numbers {" +
               "          font: bold 17px/20px Helvetica, Verdana, Tahoma;";
      _html += "word-wrap: break-word;";
      _html +=    "text-align:center;" +
                  "         }";
      _html += "</style>";

      _html += " <div class=\"numbers\">";
      for (int _idx = 0; _idx <= DrawNumbers.Count - 1; _idx++)
      {
        if (_idx > 0)
        {
          _html += "&nbsp ";
        }
        _html += ((Int32) DrawNumbers[_idx]).ToString("00");
      }
      _html += "</div>";

      // An empty result list skips the heading, but the empty second block and the closing rule
      // are still written.
      if (DrawNumbersResult.Count > 0)
      {
        _html += Resource.String("STR_VOUCHER_CASHIER_DRAW_RESULTS");
      }

      _html += " <div class=\"numbers\">";
      for (int _idx = 0; _idx <= DrawNumbersResult.Count - 1; _idx++)
      {
        if (_idx > 0)
        {
          _html += "&nbsp ";
        }

        _html += ((Int32) DrawNumbersResult[_idx]).ToString("00");
      }
      _html += "</div>";

      _html += "<hr noshade size=\"4\">";

      return _html;
    } 

    /// <summary>
    /// Produces one table row with two half-width cells, Concept on the left and Value on the
    /// right. Both strings are inserted as given, so callers add any colon themselves, and the row
    /// must go inside an open table.
    /// </summary>
    public string AddHtmlRowLine(String Concept
                                , String Value)
      {
      String _html;

        _html = string.Empty;
        _html += "" +
                 "<tr>" +
                 "  <td align=\"left\"  width=\"50%\">" +
          Concept +
                 "  </td>" +
                 "  <td align=\"right\"  width=\"50%\">" +
          Value +
                 "  </td>" +
                 "</tr>";

        return _html;
      }
  }
}
