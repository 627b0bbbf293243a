/*
 * Builds the voucher for a card draw and can add the drawn numbers to it as an HTML cell. The full
 * constructor loads the VoucherCardDraw template, its labels and its general data. The short one
 * runs only the base constructor with operation id 0 and loads none of these. AddStringNumbers
 * renders a range of numbers, either one bingo-formatted number per row or two plain numbers per
 * row, and sets the result into a named placeholder.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.CommonA.CommonConstants;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class VoucherCardDraw : WELVOLIA.CommonA.Voucher
  {

    /// <summary>
    /// Unlike the other constructor, this one loads no template, labels or general data.
    /// </summary>
    public VoucherCardDraw(
        PrintMode Mode,
        SqlTransaction SQLTransaction)
      : base(0, Mode, SQLTransaction)
    {
    }

    public VoucherCardDraw(
        Int64 OperationId,
        PrintMode Mode,
        SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      LoadVoucher("VoucherCardDraw");
      LoadVoucherResources(false, false);
      LoadVoucherGeneralData(true, false);
    }

    private void LoadVoucherResources(Boolean ShowDeposit, bool Promotion)
    {
      String _str_empty;

      _str_empty = "";
      _str_empty = Resource.String("STR_VOUCHER_CARD_DRAW_TITLE");
      AddString("STR_VOUCHER_CARD_DRAW_TITLE", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_SITE_ID") + ":";
      AddString("STR_VOUCHER_SITE_ID", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_TERMINAL_USERNAME") + ":";
      AddString("STR_VOUCHER_TERMINAL_USERNAME", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_AUTHORIZED_BY") + ":";
      AddString("STR_VOUCHER_AUTHORIZED_BY", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_TERMINAL_ID") + ":";
      AddString("STR_VOUCHER_TERMINAL_ID", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_VOUCHER_ID") + ":";
      AddString("STR_VOUCHER_VOUCHER_ID", _str_empty);

      _str_empty = Resource.String("STR_VOUCHER_CARD_DRAW_TICKET_NUMBER") + ":";
      AddString("STR_VOUCHER_CARD_DRAW_TICKET_NUMBER", _str_empty);
    }

    /// <summary>
    /// Renders every number from FirstDrawNum to LastDrawNum inclusive and stores the HTML under
    /// Parameter with an @ prefix. It returns the result of SetParameterValue.
    /// </summary>
    public Boolean AddStringNumbers(String Parameter, Int64 FirstDrawNum, Int64 LastDrawNum, Int64 MaxNumber, Boolean HasBingoFormat)
    {
      Int64 Rest;
      Int64 DrawNum;
      String DrawNumStr;
      String StrNumbers;
      int Len;
      String FontSize;

      // Width comes from MaxNumber's digit count: six or more digits give 14px text, fewer give
      // 21px. Plain numbers are zero-padded to that width, and a number already that long is left
      // as is.
      Len = MaxNumber.ToString().Length;
      if (Len >= 6)
      {
        FontSize = "14";
      }
      else
      {
        FontSize = "21";
      }

      if (HasBingoFormat)
      {
        StrNumbers = "<td>";
      }
      else
      {
        StrNumbers = "<td style=\"font-size:21px\">";
      }

      StrNumbers = StrNumbers + "<table border=\"0\" cellpadding=\"0\" cellspacing=\"0\" width=\"100%\" STYLE=\"font-size:" + FontSize + "px\" >";
      if (!HasBingoFormat)
      {
        StrNumbers = StrNumbers + "<tr>";
      }
      // Example in plain format, 7 to 9 with MaxNumber 999: "007" left-aligned, "008"
      // right-aligned and then a new row, "009" left-aligned, then the closing row tag. If
      // FirstDrawNum exceeds LastDrawNum, the loop is skipped and the plain format yields one
      // empty row.
      for (DrawNum = FirstDrawNum; DrawNum <= LastDrawNum; DrawNum++)
      {
        // The parity of the offset from the first number picks the column. It is always 0 or 1,
        // because DrawNum never drops below FirstDrawNum.
        Rest = (DrawNum - FirstDrawNum) % 2;
        if (HasBingoFormat)
        {
          DrawNumStr = DrawBingoFormat.NumberToBingo(DrawNum, MaxNumber);
          StrNumbers = StrNumbers + "<tr>" + "<td align=\"center\">" + DrawNumStr + "</td>" + "</tr>";
          // Spacer rows go between bingo numbers but not after the last one.
          if (DrawNum < LastDrawNum)
          {
            StrNumbers = StrNumbers + "<tr><td><table><tr><td>&nbsp;</td></tr></table></td></tr>";
          }
        }
        else
        {
          DrawNumStr = DrawNum.ToString().PadLeft(Len, '0');
          switch (Rest)
          {
            case 0:
              StrNumbers = StrNumbers + "<td align=\"left\">" + DrawNumStr + "</td>";
              break;

            case 1:
              StrNumbers = StrNumbers + "<td align=\"right\">" + DrawNumStr + "</td>";
              // A row closes after each right-hand number unless it is the last, when the closing
              // tag after the loop ends it.
              if (DrawNum < LastDrawNum)
              {
                StrNumbers = StrNumbers + "</tr><tr>";
              }
              break;
          }
        }
      }
      if (!HasBingoFormat)
      {
        StrNumbers = StrNumbers + "</tr>";
      }
      StrNumbers = StrNumbers + "</table></td>";

      Parameter = "@" + Parameter;
      return this.SetParameterValue(Parameter, StrNumbers);
    }

  }
}
