/*
 * Builds the draw voucher printed at a terminal, in either a winner or a loser layout. Header and
 * footer text are fetched first from the voucher business logic for the participation draw type,
 * and LoserVoucher then selects the template and branch. Both branches assemble a four-line
 * cashier block and a three-line account block with a masked card number and an anonymous fallback
 * name. The winner branch adds the draw id, bet, prize and numbers, and the loser branch shows a
 * configured title and label with bet plus winnings. AddStringNumbers separately renders a range
 * of numbers as an HTML table into a named parameter.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Text;
using System.Drawing.Imaging;

using WELVOLIA.Common;

using System.Windows.Forms;



namespace WELVOLIA.Common
{
  public class VoucherTerminalDraw : WELVOLIA.CommonA.Voucher
  {
    public VoucherTerminalDraw(  ArrayList VoucherList
                               , String[] AccountInfo
                               , Int64 OperationId
                               , String _CashierName
                               , String _Terminal
                               , String _Client
                               , String NumbersPlayed
                               , String NumbersDrawn
                               , Currency AmountBet
                               , Currency AmountWon
                               , PrintMode Mode
                               , RechargeOutputParameters OutputParams
                               , String ClientCard
                               , Int64 AccountID
                               , Boolean IsWinner
                               , Boolean LoserVoucher
                               , SqlTransaction SQLtransaction
                               )
      : base(OperationId, Mode, SQLtransaction)
    {
      String _Header_Voucher;
      String _Footer_Voucher;
      Boolean _short_footer;
      String _voucher_resource_string_resource_string_1;
      String _voucher_resource_string_resource_string_2;
      String _voucher_resource_string_resource_string_3;
      String _voucher_resource_string_resource_string_4;
      String[] _string_account_info;
      String account_string_resource_1;
      String account_string_resource_2;
      String account_string_resource_3;
      String[] _string_terminal_info;
      // _Header_Voucher and _Footer_Voucher are filled by this call and reused by whichever branch
      // runs.
      CommonA.VoucherBusinessLogic.GetVoucherInformation(SQLtransaction, CashierVoucherType.ParticipationDraw, out _Header_Voucher, out _Footer_Voucher, out _short_footer);

      if (!LoserVoucher)
      {
        LoadVoucher("VoucherTerminalDraw");

        AddString("VOUCHER_LOGO", "");
        AddString("VOUCHER_HEADER", _Header_Voucher);
        AddDateTime("VOUCHER_DATE_TIME", OutputParams.CashDeskDrawResult.m_date_draw);
        _voucher_resource_string_resource_string_1 = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + _CashierName;
        _voucher_resource_string_resource_string_2 = Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + _Terminal;
        _voucher_resource_string_resource_string_3 = Resource.String("STR_OPERATION_ID") + ": " + OperationId.ToString();
        // VoucherId is read from the base class after the base constructor has run.
        _voucher_resource_string_resource_string_4 = Resource.String("STR_VOUCHER_VOUCHER_ID") + ": " + VoucherId.ToString();
        // Four lines: cashier name, terminal, operation id and voucher id, each a resource label
        // followed by ": ".
        _string_account_info = new String[] { _voucher_resource_string_resource_string_1, _voucher_resource_string_resource_string_2, _voucher_resource_string_resource_string_3, _voucher_resource_string_resource_string_4 };

        if ( ! string.IsNullOrEmpty( ClientCard ) )
        {
          // Replaces the first 12 characters with twelve asterisks and keeps the rest, so a
          // 16-digit card shows only its last 4 digits. ClientCard must be at least 12 characters
          // long for Remove.
          ClientCard = "************" + ClientCard.Remove(0, 12);
        }

        // A null or empty holder name shows the anonymous card holder resource instead.
        if ( string.IsNullOrEmpty(_Client) )
        {
          _Client = Resource.String("STR_UC_CARD_CARD_HOLDER_ANONYMOUS");
        }

        account_string_resource_1 = Resource.String("STR_VOUCHER_CARD_DRAW_HOLDER_NAME") + ": " + _Client;
        account_string_resource_2 = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ": " + AccountID.ToString();
        account_string_resource_3 = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ": " + ClientCard;
        // Three lines: holder name, account id and masked card.
        _string_terminal_info = new String[] { account_string_resource_1, account_string_resource_2, account_string_resource_3 };

        AddMultipleLineString("VOUCHER_HEADER", "");
        AddMultipleLineString("VOUCHER_CASHIER_INFO", _string_account_info);
        AddString("VOUCHER_TITLE", Resource.String("STR_VOUCHER_CARD_TERMINAL_DRAW_TITLE"));
        AddMultipleLineString("VOUCHER_ACCOUNT_INFO", _string_terminal_info);

        // Bet and drawn numbers
        AddString("LBL_DRAW_NUMBER", Resource.String("STR_VOUCHER_CASHIER_DRAW_NUMBER"));
        AddString("DRAW_NUMBER", OutputParams.CashDeskDrawResult.m_draw_id.ToString());
        AddString("LBL_BET", Resource.String("STR_CASHIER_GAMING_TABLE_BET_GROUP_BOX"));
        AddCurrency("DRAW_BET", AmountBet);
        AddString("LBL_PRIZE", Resource.String("STR_FRM_LAST_MOVEMENTS_003"));
        // A non-winner always prints a zero prize in this branch, whatever AmountWon was passed
        // in.
        if (!IsWinner)
        {
          AmountWon = 0;
        }
        AddCurrency("DRAW_PRIZE", AmountWon);
        // NumbersPlayed and NumbersDrawn are written as given, with no formatting here.
        AddString("VOUCHER_NUMBERS", NumbersPlayed);
        AddString("LBL_VOUCHER_NUMBERS", Resource.String("STR_VOUCHER_CASHIER_DRAW_RESULTS"));
        AddString("VOUCHER_DRAWN_NUMBERS", NumbersDrawn);

        AddString("VOUCHER_FOOTER", _Footer_Voucher);
      }
      else
      {
        // The loser layout uses its own template and repeats the same cashier and account blocks
        // as the winner branch.
        LoadVoucher("VoucherTerminalDrawLoser");

        AddString("VOUCHER_LOGO", "");
        AddString("VOUCHER_HEADER", _Header_Voucher);
        AddDateTime("VOUCHER_DATE_TIME", OutputParams.CashDeskDrawResult.m_date_draw);
        _voucher_resource_string_resource_string_1 = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": " + _CashierName;
        _voucher_resource_string_resource_string_2 = Resource.String("STR_VOUCHER_TERMINAL_ID") + ": " + _Terminal;
        _voucher_resource_string_resource_string_3 = Resource.String("STR_OPERATION_ID") + ": " + OperationId.ToString();
        _voucher_resource_string_resource_string_4 = Resource.String("STR_VOUCHER_VOUCHER_ID") + ": " + VoucherId.ToString();
        String[] _string_ter_info
          = new String[] { _voucher_resource_string_resource_string_1, _voucher_resource_string_resource_string_2, _voucher_resource_string_resource_string_3, _voucher_resource_string_resource_string_4 };

        if ( ! string.IsNullOrEmpty( ClientCard ))
        {
          ClientCard = "************" + ClientCard.Remove(0, 12);
        }

        if ( string.IsNullOrEmpty(_Client) )
        {
          _Client = Resource.String("STR_UC_CARD_CARD_HOLDER_ANONYMOUS");
        }

        account_string_resource_1 = Resource.String("STR_VOUCHER_CARD_DRAW_HOLDER_NAME") + ": " + _Client;
        account_string_resource_2 = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ": " + AccountID.ToString();
        account_string_resource_3 = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ": " + ClientCard;
        String[] _string_client_info
          = new String[] { account_string_resource_1, account_string_resource_2, account_string_resource_3 };

        AddMultipleLineString("VOUCHER_HEADER", "");
        AddMultipleLineString("VOUCHER_CASHIER_INFO", _string_ter_info);
        // The title and label come from general parameters in group CashDesk.Draw.02 rather than
        // from resources.
        AddString("VOUCHER_TITLE", GeneralParam.GetString("CashDesk.Draw.02", "LoserPrizeVoucherTitle"));
        AddMultipleLineString("VOUCHER_ACCOUNT_INFO", _string_client_info);

        AddString("LBL_LOSER", GeneralParam.GetString("CashDesk.Draw.02", "Voucher.LoserPrizeLabel"));
        // The loser amount is winnings plus bet, e.g. a bet of 10 and winnings of 2 print 12.
        // AmountWon is not zeroed on this path.
        AddCurrency("DRAW_LOSER", AmountWon + AmountBet);

        AddString("VOUCHER_FOOTER", _Footer_Voucher);
      }
    } // VoucherTerminalDraw

    #region Private Methods

    private void LoadVoucherResources(Boolean ShowDeposit, Boolean Promotion)
    {
      String _aux_string;

      _aux_string = Resource.String("STR_VOUCHER_CARD_DRAW_TITLE");
      AddString("STR_VOUCHER_CARD_DRAW_TITLE", _aux_string);

      _aux_string = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _aux_string);

      _aux_string = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _aux_string);

      _aux_string = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _aux_string);

      _aux_string = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _aux_string);

      _aux_string = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _aux_string);

      _aux_string = Resource.String("STR_VOUCHER_CARD_DRAW_TICKET_NUMBER") + ":";
      AddString("STR_VOUCHER_CARD_DRAW_TICKET_NUMBER", _aux_string);

    }

    /// <summary>
    /// Renders the numbers FirstDrawNum through LastDrawNum as one HTML cell holding a table,
    /// stores it under Parameter with an "@" prefix, and returns SetParameterValue's result.
    /// </summary>
    public Boolean AddStringNumbers(String Parameter, Int64 FirstDrawNum, Int64 LastDrawNum, Int64 MaxNumber, bool HasBingoFormat)
    {
      Int64 _break_line = 0;
      Int64 _num = 0;
      String _number_string = "";
      int _digits_number = 0;
      String _font_size = "";

      // The padding width is the digit count of MaxNumber, e.g. 99 gives 2, so 5 prints as 05. Six
      // or more digits shrink the inner table font from 150% to 100%.
      _digits_number = MaxNumber.ToString().Length;
      if ( _digits_number >= 6)
      {
        _font_size = "100";
      }
      else
      {
        _font_size = "150";
      }

      // The bingo layout leaves the outer cell unstyled, while the plain layout enlarges it to
      // 150%.
      if (HasBingoFormat)
      {
        _number_string = "<td>";
      }
      else
      {
        _number_string = "<td style=\"font-size:150%\">";
      }

      //Ajusta el tamaño de la tabla que contendrá los números
      _number_string += "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" STYLE=\"font-size:"
                        + _font_size + "%\" >";

      // Only the plain layout opens a row here, because the bingo layout writes a full row for
      // each number.
      if (!HasBingoFormat)
      {
        _number_string += "<tr>";
      }

      // When FirstDrawNum exceeds LastDrawNum the loop is skipped, so the plain layout yields one
      // empty row and the bingo layout an empty table.
      for (_num = FirstDrawNum; _num <= LastDrawNum; _num++)
      {
        // Set two columns with the right alignment in the second column.
        _break_line = (_num - FirstDrawNum) % 2;

        if (HasBingoFormat)
        {
          // Each number gets its own centered row, converted by DrawBingoFormat.NumberToBingo
          // using MaxNumber.
          _number_string = _number_string + "<tr><td align=\"center\">" + DrawBingoFormat.NumberToBingo(_num, MaxNumber) + "</td></tr>";
          // A spacer row goes between numbers but not after the last one.
          if (_num < LastDrawNum)
          {
            _number_string += "<tr><td><table><tr><td>&nbsp;</td></tr></table></td></tr>"; //Add table final
          }

        }
        else
        {
          switch (_break_line)
          {
            case 0:
              // Even offsets fill a row's left cell.
              _number_string = _number_string + "<td align=\"left\">" + _num.ToString().PadLeft(_digits_number, '0') + "</td>";
              break;

            case 1:
              _number_string = _number_string + "<td align=\"right\">" + _num.ToString().PadLeft(_digits_number, '0') + "</td>";
              // After an odd offset the row closes and a new one opens, unless this was the last
              // number. For example, 1 to 3 with MaxNumber 99 gives rows "01 02" and "03".
              if (_num < LastDrawNum)
              {
                _number_string += "</tr><tr>";
              }
              break;

            default:
              break;
          }
        }
      }//for

      // Closes the last open row, whether it holds one cell or two.
      if (!HasBingoFormat)
      {
        _number_string += "</tr>";
      }

      _number_string += "</table></td>";

      // The "@" prefix gives the key the same form as the other SetParameterValue keys, such as
      // "@VOUCHER_CARD_ADD_TEXT_TOTAL_AMOUNT".
      Parameter = "@" + Parameter;
      return SetParameterValue(Parameter, _number_string);
    }

    #endregion
  } // VoucherTerminalDraw

}
