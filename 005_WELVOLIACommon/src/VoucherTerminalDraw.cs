/*
 * Builds the printed voucher for a terminal draw from one of two templates: VoucherTerminalDraw
 * for the normal result, or VoucherTerminalDrawLoser when LoserVoucher is set. The constructor
 * first reads the header and footer texts through VoucherBusinessLogic. It then loads the template
 * and fills its named fields with cashier lines, masked account lines, amounts and, on the normal
 * path, draw numbers. AddStringNumbers renders a range of draw numbers as an HTML table cell,
 * either two per row or one per row in bingo format, and stores it through SetParameterValue.
 */
using System;
using System.Collections;
using System.Text;
using System.Windows.Forms;
using WELVOLIA.Common;
using System.Drawing.Imaging;
using System.Data.SqlClient;
using System.Drawing.Drawing2D;

namespace WELVOLIA.Common
{
  public class VoucherTerminalDraw : Voucher
  {
    /// <summary>
    /// Both branches build the same header, cashier and account blocks; only the template, title
    /// and amounts differ, so a change to a shared block has to be made in both branches.
    /// </summary>
    public VoucherTerminalDraw(ArrayList VoucherList,
                                   String[] AccountInfo,
                                   Int64 OperationId,
                                   String _CashierName,
                                   String _Terminal,
                                   String _Client,
                                   String NumbersPlayed,
                                   String NumbersDrawn,
                                   Currency AmountBet,
                                   Currency AmountWon,
                                   PrintMode Mode,
                                   RechargeOutputParameters OutputParams,
                                   String ClientCard,
                                   Int64 AccountID,
                                   Boolean IsWinner,
                                   Boolean LoserVoucher,
                                   SqlTransaction SQLtransaction)
      : base(Mode, SQLtransaction)
    {
      String _aux_str;
      String _aux_str1;
      String _aux_str2; // Used To Manipulate Strings
      String _cashier_name; // Voucher header
      String _cashier_terminal_name; // Voucher footer
      String _operation_number; // Operation Number
      String _holder_name; // Holder Name
      String _account_number; // Account Number
      String _card_number; // Card Number

      Boolean _print_account_number;

      String[] _cashier_info;
      String[] _account_info;

      // Fills _cashier_name for the header and _cashier_terminal_name for the footer; this has to
      // run before either branch uses them.
      VoucherBusinessLogic.GetVoucherInformation (SQLtransaction,
                                                  CashierVoucherType.NotSet,                                                  
                                                  out _cashier_name,
                                                  out _cashier_terminal_name,
                                                  out _print_account_number);

      if (!LoserVoucher)
      {
        // Normal layout: it shows the draw number, bet, prize and the numbers played and drawn,
        // none of which the loser layout prints.
        LoadVoucher("VoucherTerminalDraw");

        AddString("VOUCHER_LOGO", "");
        AddString("VOUCHER_HEADER", _cashier_name);

        // Date and Time
        AddDateTime("VOUCHER_DATE_TIME", OutputParams.CashDeskDrawResult.m_date_draw);

        // Cashier information
        _aux_str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": "
                       + _CashierName;
        _aux_str1 = Resource.String("STR_VOUCHER_TERMINAL_ID") + ": "
                        + _Terminal;
        _aux_str2 = Resource.String("STR_OPERATION_ID") + ": " + OperationId.ToString();
        // VoucherId is read from the base Voucher, whose constructor has already run by this
        // point.
        _operation_number = Resource.String("STR_VOUCHER_VOUCHER_ID") + ": " + this.VoucherId.ToString();

        _cashier_info = new String[] { _aux_str,
                                       _aux_str1,
                                       _aux_str2,
                                       _operation_number };

        // Account information
        if (!String.IsNullOrEmpty(ClientCard))
        {
          // Replaces the first 12 characters with 12 asterisks, so a 20-character card prints as
          // 12 asterisks followed by its last 8 characters. A card shorter than 12 characters
          // makes Remove throw ArgumentOutOfRangeException.
          ClientCard = "************" + ClientCard.Remove(0, 12);
        }

        if (String.IsNullOrEmpty(_Client))
        {
          // An empty holder name prints the anonymous-holder resource text instead.
          _Client = Resource.String("STR_UC_CARD_CARD_HOLDER_ANONYMOUS");
        }

        _holder_name = Resource.String("STR_VOUCHER_CARD_DRAW_HOLDER_NAME") + ": "
                       + _Client;
        _account_number = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ": "
                          + AccountID.ToString();
        _card_number = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ": "
                       + ClientCard;

        _account_info = new String[] { _holder_name,
                                       _account_number,
                                       _card_number };

        // Header Ticket Information
        AddMultipleLineString("VOUCHER_HEADER", "");
        AddMultipleLineString("VOUCHER_CASHIER_INFO", _cashier_info);
        AddString("VOUCHER_TITLE", Resource.String("STR_VOUCHER_CARD_TERMINAL_DRAW_TITLE"));
        AddMultipleLineString("VOUCHER_ACCOUNT_INFO", _account_info);

        AddString("LBL_DRAW_NUMBER", Resource.String("STR_VOUCHER_CASHIER_DRAW_NUMBER"));
        AddString("DRAW_NUMBER", OutputParams.CashDeskDrawResult.m_draw_id.ToString());

        //     BET
        AddString("LBL_BET", Resource.String("STR_CASHIER_GAMING_TABLE_BET_GROUP_BOX"));
        AddCurrency("DRAW_BET", AmountBet);

        //     PRIZE
        AddString("LBL_PRIZE", Resource.String("STR_FRM_LAST_MOVEMENTS_003"));

        // Only a winner shows the AmountWon that was passed in; otherwise the prize line shows
        // zero whatever the argument was.
        if (!IsWinner)
        {
          // If I'm not a winner, prize must be 0
          AmountWon = 0;
        }

        AddCurrency("DRAW_PRIZE", AmountWon);

        AddString("VOUCHER_NUMBERS", NumbersPlayed);
        AddString("LBL_VOUCHER_NUMBERS", Resource.String("STR_VOUCHER_CASHIER_DRAW_RESULTS"));
        AddString("VOUCHER_DRAWN_NUMBERS", NumbersDrawn);

        // Footer Ticket Legend
        AddString("VOUCHER_FOOTER", _cashier_terminal_name);
      }
      else
      {
        // Loser voucher
        LoadVoucher("VoucherTerminalDrawLoser");

        AddString("VOUCHER_LOGO", "");
        AddString("VOUCHER_HEADER", _cashier_name);

        // Date and Time
        AddDateTime("VOUCHER_DATE_TIME", OutputParams.CashDeskDrawResult.m_date_draw);

        // Cashier information
        _aux_str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ": "
                       + _CashierName;
        _aux_str1 = Resource.String("STR_VOUCHER_TERMINAL_ID") + ": "
                        + _Terminal;
        _aux_str2 = Resource.String("STR_OPERATION_ID") + ": " + OperationId.ToString();
        _operation_number = Resource.String("STR_VOUCHER_VOUCHER_ID") + ": " + this.VoucherId.ToString();

        _cashier_info = new String[] { _aux_str,
                                       _aux_str1,
                                       _aux_str2,
                                       _operation_number };

        // Account information
        if (!String.IsNullOrEmpty(ClientCard))
        {
          // Same masking rule as the normal voucher: at least 12 characters are required.
          ClientCard = "************" + ClientCard.Remove(0, 12);
        }

        if (String.IsNullOrEmpty(_Client))
        {
          _Client = Resource.String("STR_UC_CARD_CARD_HOLDER_ANONYMOUS");
        }

        _holder_name = Resource.String("STR_VOUCHER_CARD_DRAW_HOLDER_NAME") + ": "
                       + _Client;
        _account_number = Resource.String("STR_VOUCHER_CARD_ACCOUNT_ID") + ": "
                          + AccountID.ToString();
        _card_number = Resource.String("STR_VOUCHER_CARD_CARD_ID") + ": "
                       + ClientCard;

        _account_info = new String[] { _holder_name,
                                       _account_number,
                                       _card_number };

        // Header Ticket Information
        AddMultipleLineString("VOUCHER_HEADER", "");
        AddMultipleLineString("VOUCHER_CASHIER_INFO", _cashier_info);
        // Loser texts come from general parameters in group CashDesk.Draw.02 rather than resource
        // strings. The amount printed below is AmountWon + AmountBet, and AmountWon is not zeroed
        // on this path: 0 won on a bet of 50 prints 50.
        AddString("VOUCHER_TITLE", GeneralParam.GetString("CashDesk.Draw.02", "LoserPrizeVoucherTitle"));
        AddMultipleLineString("VOUCHER_ACCOUNT_INFO", _account_info);

        //     TITLE
        AddString("LBL_LOSER", GeneralParam.GetString("CashDesk.Draw.02", "Voucher.LoserPrizeLabel"));

        //     AMOUNT
        AddCurrency("DRAW_LOSER", AmountWon + AmountBet);

        // Footer Ticket Legend
        AddString("VOUCHER_FOOTER", _cashier_terminal_name);

      }// Loser Voucher

    }// VoucherTerminalDraw

    /// <summary>
    /// Adds label texts with a trailing colon under keys equal to their resource names, such as
    /// STR_VOUCHER_SITE_ID.
    /// </summary>
    private void LoadVoucherResources(Boolean ShowDeposit, Boolean Promotion)
    {
      String _aux_str;

      _aux_str = Resource.String("STR_VOUCHER_CARD_DRAW_TITLE");
      AddString("STR_VOUCHER_CARD_DRAW_TITLE", _aux_str);

      _aux_str = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _aux_str);

      _aux_str = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _aux_str);

      _aux_str = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _aux_str);

      _aux_str = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _aux_str);

      _aux_str = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _aux_str);

      _aux_str = Resource.String("STR_VOUCHER_CARD_DRAW_TICKET_NUMBER") + ":";
      AddString("STR_VOUCHER_CARD_DRAW_TICKET_NUMBER", _aux_str);
    }//LoadVoucherResources
    /// <summary>
    /// Renders the numbers FirstDrawNum through LastDrawNum inclusive into one HTML cell, stores it
    /// as parameter "@" + Parameter and returns SetParameterValue's result. When FirstDrawNum
    /// exceeds LastDrawNum the loop does not run, and an empty table is stored.
    /// </summary>
    public Boolean AddStringNumbers(String Parameter, Int64 FirstDrawNum, Int64 LastDrawNum, Int64 MaxNumber, Boolean HasBingoFormat)
    {
      Int64 _increm;
      String _numbers;
      String _number;
      Int32 _maxToStr;
      String _maxToPrint;

      // Avoid that number fields override vertical parameters
      _maxToStr = MaxNumber.ToString().Length;
      // Six or more digits in MaxNumber shrink the table font to 100%, otherwise it is 150%:
      // MaxNumber 99999 has 5 digits and gets 150, while 100000 has 6 and gets 100. The digit
      // count also sets the zero padding below.
      if (_maxToStr >= 6)
      {
        _maxToPrint = "100";
      }
      else
      {
        _maxToPrint = "150";
      }

      if (HasBingoFormat)
      {
         _numbers = "<td>";
      }
      else
      {
        // Non-bingo output also sets the outer cell to 150%; CSS percentage font sizes are
        // relative to the parent, so the two sizes compound.
        _numbers = "<td style=\"font-size:150%\">";
      }
      _numbers = _numbers + "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" STYLE=\"font-size:" + _maxToPrint + "%\" >";

      if (!HasBingoFormat)
      {
        _numbers = _numbers + "<tr>";
      }
      for (Int64 i = FirstDrawNum; i <= LastDrawNum; ++i)
      {
        // The parity of the offset from FirstDrawNum, not of the number itself, picks the column:
        // with FirstDrawNum 5, values 5 and 7 go left and 6 and 8 go right.
        _increm = (i - FirstDrawNum) % 2;
        if (HasBingoFormat)
        {
          // Each bingo number gets its own centred row, with a spacer row between numbers but none
          // after the last.
          _number = DrawBingoFormat.NumberToBingo(i, MaxNumber);

          // Build the td need to show the second column/row
          // Open the row
          _numbers = _numbers + "<tr><td align=\"center\">" + _number + "</td></tr>";
          if (i < LastDrawNum)
          {
            // Uses the separator
            _numbers = _numbers + "<tr><td><table><tr><td>&nbsp;</td></tr></table></td></tr>";
          }
        }
        else
        {
          // Build the td need to show the second column
          // Get the number as string
          _number = i.ToString().PadLeft(_maxToStr, '0');

          switch (_increm)
          {
            case 0:
              // Opens a row
              _numbers = _numbers + "<td align=\"left\">" + _number + "</td>";
              break;

            case 1:
              // Closes a row and makes a separator
              _numbers = _numbers + "<td align=\"right\">" + _number + "</td>";
              // The break is skipped after the last number so the closing </tr> below ends the
              // final row; an odd count leaves the last row with only a left cell.
              if (i < LastDrawNum)
              {
                _numbers = _numbers + "</tr><tr>";
              }
              break;
          }
        }
      }
      // Closes the row opened before the loop or by the last break; bingo rows are each closed
      // inline.
      if (!HasBingoFormat)
      {
        _numbers = _numbers + "</tr>";
      }

      _numbers = _numbers + "</table></td>";

      // Callers pass the name without the @ prefix, which is added here before SetParameterValue.
      Parameter = "@" + Parameter;
      return base.SetParameterValue(Parameter, _numbers);
    }
  }
}
