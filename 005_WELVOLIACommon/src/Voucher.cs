using System;
using System.Data.SqlClient;
using System.Drawing.Printing;
using System.Management;
using System.Windows.Forms;
using System.Xml.XPath;
using System.Web;
using System.Collections.Generic;
using System.Globalization;
using Bralavia.Logger;


namespace WELVOLIA.Common
{
  /// <summary>
  /// Receipt built by replacing "@"-prefixed placeholders in VoucherHTML. Each Add* call rewrites
  /// the whole HTML string, so the order of calls matters when one placeholder name is a prefix of
  /// another.
  /// </summary>
  public partial class Voucher
  {
    #region constant
    public const string VOUCHER_DIV_REPRINT = "<div id=\"HIDDEN_REPRINT_TEXT\"></div>";
    public const string VOUCHER_DIV_UNDO_OPERATION = "<div id=\"HIDDEN_UNDO_OPERATION_TEXT\"></div>";
    public const string VOUCHER_DIV_EXCHANGE = "@HIDDEN_EXCHANGE_TEXT";
    public const int VOUCHER_CACHIER_INFO_MAX_ELEMENTS = 20;
    #endregion // constant

    public string     VoucherFileName;            // Template from file        Deprecated - Use VoucherHTML
    public Boolean    PrintVoucher;               // flag to print voucher

    public string     VoucherHTML;                // Voucher HTML source code
    public int        VoucherMode;                // Voucher mode: 0 remote, 1 local
    public DateTime   VoucherDateTime;            // Voucher date
    public SequenceId VoucherSequenceId;          // Voucher Id   Deprecated - Use Id property
    public Int64      VoucherSeqNumber;           // Printed voucher number
    public PrintMode  PrintMode;                  // Voucher printing mode

    public SqlTransaction SqlTrx;

    public long CancelledSequenceId;
    public CashierVoucherType VoucherType;
    public OperationCode OperationCode;

    public OperationVoucherParams.VoucherParameters m_voucher_params;

    private Int32 m_num_pending_copies;
    public Int32 NumPendingCopies
    {
      get
      {
        return m_num_pending_copies; 
      }
      set
      {
        m_num_pending_copies = value;
      }
    }

    // Obsolete.
    public long VoucherId;                        // See Id property instead

    protected string VoucherHeader;               // Voucher header    Deprecated - Use VoucherHTML
    protected string VoucherFooter;               // Voucher footer    Deprecated - Use VoucherHTML
   
    public enum VoucherTypes
    {
      CardAdd = 0,
      CardRedeem = 1,
      FillIn = 2,
      FillOut = 3,
      OpenCash = 4,
      CloseCash = 5,
      MBCardChangeLimit = 6,
      MBCardCashDeposit = 7,
      StatusCash = 8,
      CardReplacement = 9,
      MBCardSetLimit = 10,
      CancelPromotions = 11,
      TicketRedeem = 12,
      ChipsSaleAmountInput = 13,
      ChipsSaleWithRecharge = 14,
      GenericAmountInput = 15,
      AmountRequest = 16,
      ChipsPurchaseAmountInput = 17,
      ChipsSwap = 18,
      ChipsStock = 19,
      CageConcepts = 20,
      ChangeChipsIn = 21,
      ChangeChipsOut = 22,
      DropBoxCount = 23,
      CreditLineGetMarker = 24,
      WinLoss = 25,
      C2GOCashInInternal = 26,
      C2GOCashInExternal = 27,
      C2GOCashOutInternal = 28,
      C2GOCashOutExternal = 29,
      DropBoxMovement = 30,
      TipsCount = 31,
      CashOutTicket = 32,
      CashDeskDraw = 33,
      CashDeskDrawComplementary = 34,
      SummaryCreditsTicket = 35,
    }

    public Voucher()
    {
      VoucherId = 0;
      VoucherHTML = "";
      VoucherFileName = "";
      VoucherHeader = "";
      VoucherFooter = "";
      PrintVoucher = false;
    }

    public long Id
    {
      get { return VoucherId; }
    }

    // PURPOSE:   Sets a voucher element to a value.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Parameter         : @Parameter which will be replaced by Value.
    //          - Value             : value to be set in template.
    //          
    //      - OUTPUT:               : none.
    //
    public Boolean SetParameterValue(string Parameter, string Value)
    {
      try
      {
        // Replace substitutes every occurrence, not only the first. Replacing "@AMOUNT" before
        // "@AMOUNT_TOTAL" would corrupt the longer placeholder. A null VoucherHTML throws here and
        // the method returns false after logging.
        string NewVoucherHTML = VoucherHTML.Replace(Parameter, Value);
        VoucherHTML = NewVoucherHTML;

        return true;
      }

      catch (Exception exc)
      {
        Log.Error(string.Format("SetParameterValue ({0}, {1}) failed!. Exception: {2}", Parameter, Value, exc.Message));
      }

      return false;
    } // SetParameterValue

    //Provides the non-default encoding for setting the invalid HTML characters to equivalent html representation
    //Uses HtmlEncode method which encodes a string to be displayed in a browser.
    private string EncodeHTMLSpecialChars(string InputString, bool HTMLSpaceChar)
    {
      string _final_string;

      // Encoding comes before any markup is added, so "<" or "&" in the data prints as text and
      // cannot break the template.
      _final_string = HttpUtility.HtmlEncode(InputString);

      if (HTMLSpaceChar)
      {
        // Amounts and numbers use non-breaking spaces so the printer never wraps them between
        // symbol and digits.
        _final_string = _final_string.Replace(" ", "&nbsp;");
      }

      return _final_string;
    }

    private string ConvertCurrencyToLetters(Currency Value)
    {
      return NumberToLetter.CurrencyString((decimal)Value);
    }

    // PURPOSE:   Add a string to the voucher
    //
    //  PARAMS:
    //      - INPUT:
    //          - Parameter         : String containing the parameter to be replaced in voucher.
    //          - Value             : value to be set in template.
    //          
    //      - OUTPUT:               : none.
    //
    public Boolean AddString(string Parameter, string Value)
    {
      string _value;

      _value = "";
      _value = EncodeHTMLSpecialChars(Value, false);

      Parameter = "@" + Parameter;

      return SetParameterValue(Parameter, _value);
    } // AddString

    // PURPOSE:   Add a HTML string to the voucher
    //
    //  PARAMS:
    //      - INPUT:   
    //
    //          - Parameter:  = String containing the parameter to be replaced in voucher.
    //          - Value:      = value to be set in template.
    //          
    //      - OUTPUT:               : FALSE if there is any error.
    //
    public Boolean AddStringHTML(string Parameter, string Value)
    {
      string _value;

      _value = "";
      _value = Value;

      Parameter = "@" + Parameter;
      
      return SetParameterValue(Parameter, _value);
    } // AddStringHTML

    public Boolean AddStringPercent(string Parameter, Decimal Value, int Decimals)
    {
      string _value;

      _value = "";
      _value = EncodeHTMLSpecialChars(Convert.ToString(Math.Round(Value, Decimals)) + " %", true);

      Parameter = "@" + Parameter;

      return SetParameterValue(Parameter, _value);
    } // AddStringPercent

    public void AddStringIf(String Parameter, String Value, Boolean ShowValue)
    {
      var _str_value = string.Empty;

      if (ShowValue)
      {
        _str_value = Value;
      }

      AddString(Parameter, _str_value);
    } // AddStringIf

    // PURPOSE: Masks the card information given.
    //
    //  PARAMS:
    //
    //      - INPUT:
    //          -String Value
    //          -String parameter
    //      - OUTPUT:
    //          -String Value
    private string EncryptText(string Parameter, string Value)
    {
      try
      {
        switch (Parameter)
        {
          case "VOUCHER_CARD_CARD_ID":
            // Keeps only the characters after the first 12. A value shorter than that throws, and
            // the catch then returns an empty string instead of the unmasked value.
            Value = "************" + Value.Remove(0, 12);
            break;

          case "VOUCHER_CARD_ACCOUNT_ID":
            // The mask is always 14 asterisks, whatever the length of the value. Only the first
            // two characters are dropped, and a value shorter than 2 returns an empty string.
            Value = "**************" + Value.Remove(0, 2); ;
            break;
          default:
            break;
        }
      }
      catch (Exception)
      {
        return "";
      }
      return Value;
    }

    public Boolean AddMultipleLineString(string Parameter, string PlainData)
    {
      string[] MultiLineData;

      if (!String.IsNullOrEmpty(PlainData))
      {
        // Turns a literal backslash-n sequence, as stored in configuration text, into a real line
        // break before splitting.
        MultiLineData = PlainData.Replace(@"\n", "\n").Split('\n');
      }
      else
      {
        // Null or empty input still replaces the placeholder, with an empty string, so no raw "@"
        // token is left on the receipt.
        MultiLineData = new[] { "" };
      }

      return AddMultipleLineString(Parameter, MultiLineData);
    } // AddMultipleLineString

    // PURPOSE: Add a multiline data in the voucher.
    //
    //  PARAMS:
    //    - INPUT  :
    //        - Parameter       Voucher parameter name to replace.
    //        - MultiLineData   Multiline string to replace.
    //        - Encode          Boolean is true if the Data must br Encode.
    //      
    //    - OUTPUT :
    //
    // RETURNS:
    //    - TRUE : If the AddMultipleLineString function finished correctly.
    //    - FALSE: If the AddMultipleLineString function finished with erros.
    //
    public Boolean AddMultipleLineString(string Parameter, string[] MultiLineData)
    {
      return AddMultipleLineString(Parameter, MultiLineData, true);
    } // AddMultipleLineString

    public Boolean AddMultipleLineString(string Parameter, string[] MultiLineData, Boolean Encode)
    {
      return AddMultipleLineString(Parameter, MultiLineData, Encode, true, false);
    } // AddMultipleLineString

    public Boolean AddMultipleLineString(string Parameter, string[] MultiLineData, Boolean Encode, Boolean AddBr, bool IsHTML = false)
    {
      string _value;
      string _final_value;
      _value = "";
      _final_value = "";

      Parameter = "@" + Parameter;
      int _count_length = MultiLineData.Length;

      for (int _i = 0; _i < _count_length; _i++)
      {
        // Empty lines are dropped completely, so blank lines in the input never add vertical
        // space.
        if (!String.IsNullOrEmpty(MultiLineData[_i]))
        {
          if (Encode)
          {
            _value = EncodeHTMLSpecialChars(MultiLineData[_i], false);
          }
          else
          {
            _value = MultiLineData[_i];
          }

          if (!IsHTML)
          {
            // Replace NewLine Caracter ("\r\n") with <br>
            _value = _value.Replace(Environment.NewLine, "<br />");
          }

          if (AddBr)
          {
            _value = _value + "<br>\n";
          }
          else
          {
            _value = _value + "\n";
          }

          _final_value = _final_value + _value;
        }
      }

      return SetParameterValue(Parameter, _final_value);
    } // AddMultipleLineString


    public Boolean AddCurrency(string Parameter, Boolean ConvertToNegative, Currency Value)
    {
      // Negation is applied before formatting, so the printed string carries the culture's
      // negative currency pattern.
      return AddCurrency(Parameter, ConvertToNegative ? Value * -1 : Value, false);
    }



    // PURPOSE:   Add a Currency to the template.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Parameter         : String containing the parameter to be replaced in voucher.
    //          - Value             : Currency to be replaced.
    //          
    //      - OUTPUT:               : none.
    //
    public Boolean AddCurrency(string Parameter, Currency Value)
    {
      return AddCurrency(Parameter, Value, false);
    } // AddCurrency

    public Boolean AddCurrencyIf(string Parameter, Currency Value, Boolean ShowValue)
    {
      if (ShowValue)
      {
        return AddCurrency(Parameter, Value);
      }

      // Hiding the value still clears the placeholder, so the template never shows the raw token.
      return AddString(Parameter, string.Empty);
    } // AddCurrencyIf


    // PURPOSE:   Add a Currency to the template.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Parameter         : String containing the parameter to be replaced in voucher.
    //          - Value             : Currency to be replaced.
    //          - WithLetters       : if true then in next line add written in spanish.
    //          
    //      - OUTPUT:               : none.
    //
    public Boolean AddCurrency(string Parameter, Currency Value, Boolean WithLetters)
    {
      string _value;
      string _value_written;

      _value = "";
      _value_written = "";

      _value = Value.ToString() ;
      _value = EncodeHTMLSpecialChars(_value, true);
      if (WithLetters)
      {
        _value_written = EncodeHTMLSpecialChars(ConvertCurrencyToLetters(Value), false);

        // The words are HTML-encoded, but the "<br/>" joining them is inserted afterwards so it
        // remains markup.
        _value = _value + "<br/>" + _value_written;

      }

      Parameter = "@" + Parameter;

      return SetParameterValue(Parameter, _value);
    } // AddCurrency

    public Boolean AddCurrencyWithOutSymbol(string Parameter, Currency Value)
    {
      string _value;

      _value = "";

      _value = Value.ToString();
      _value = EncodeHTMLSpecialChars(_value, true);

      // Without this guard an empty CurrencySymbol would reach Replace, which throws on an empty
      // search string.
      if (NumberFormatInfo.CurrentInfo.CurrencySymbol.Length > 0)
      {
        if (_value.Contains(NumberFormatInfo.CurrentInfo.CurrencySymbol))
        { 
          // Remove currency symbol since it is already printed
          _value = _value.Replace(NumberFormatInfo.CurrentInfo.CurrencySymbol, "");
        }
      }
      
      Parameter = "@" + Parameter;

      return SetParameterValue(Parameter, _value);

    } // AddCurrencyWithOutSymbol

    // PURPOSE:   Add a Int to the template.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Parameter         : String containing the parameter to be replaced in voucher.
    //          - Value             : Value to be replaced.
    //          
    //      - OUTPUT:               : none.
    //
    public Boolean AddNumber(string Parameter, int Value)
    {
      string _value;

      _value = "";

      // An int formatted with two decimals, e.g. 1234 prints as "1,234.00", with separators from
      // the current culture.
      _value = Value.ToString("#,##0.00");
      _value = EncodeHTMLSpecialChars(_value, true);

      Parameter = "@" + Parameter;

      return SetParameterValue(Parameter, _value);

    } // AddNumber

    // PURPOSE:   Add a Points to the template.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Parameter         : String containing the parameter to be replaced in voucher.
    //          - Value             : Points to be replaced.
    //          
    //      - OUTPUT:               : none.
    //
    public Boolean AddPoint(string Parameter, Points Value)
    {
      string _value;

      _value = "";

      _value = Value.ToString();
      _value = EncodeHTMLSpecialChars(_value, true);

      Parameter = "@" + Parameter;

      return SetParameterValue(Parameter, _value);

    } // AddPoint

    // PURPOSE:   Add an Integer to the template (printed with separators).
    //
    //  PARAMS:
    //      - INPUT:
    //          - Parameter         : String containing the parameter to be replaced in voucher.
    //          - Value             : Integer to be replaced.
    //          
    //      - OUTPUT:               : none.
    //
    public Boolean AddInteger(string Parameter, int Value)
    {
      string _value;

      _value = "";

      _value = Value.ToString("#,##0");
      _value = EncodeHTMLSpecialChars(_value, true);

      Parameter = "@" + Parameter;

      return SetParameterValue(Parameter, _value);

    } // AddInteger

    // PURPOSE:   Add a Date to the template.
    //
    //  PARAMS:
    //      - INPUT:
    //          - Parameter         : String containing the parameter to be replaced in voucher.
    //          - Value             : Date to be replaced.
    //          
    //      - OUTPUT:               : none.
    //
    public Boolean AddDateTime(string Parameter, DateTime Value)
    {
      string _value;

      _value = "";

      _value = Format.CustomFormatDateTime (Value, true);
      _value = EncodeHTMLSpecialChars(_value, false);

      Parameter = "@" + Parameter;

      return SetParameterValue(Parameter, _value);

    } // AddDateTime

    public Boolean AddCurrencyInLetters(string Parameter, Currency Value)
    {

      string _value_written;

      _value_written = ConvertCurrencyToLetters(Value);

      _value_written = EncodeHTMLSpecialChars(_value_written, false);

      Parameter = "@" + Parameter;

      return SetParameterValue(Parameter, _value_written);
    }

    public void ReplaceCurrencySimbol(String ReplacementValue)
    {
      string _new_voucher;

      // Hide script tag temporary in order to prevent script modifications
      _new_voucher = VoucherHTML.Replace("<script type='text/javascript'>$", "@STR_JAVASCRIPT");
      _new_voucher = _new_voucher.Replace(NumberFormatInfo.CurrentInfo.CurrencySymbol, ReplacementValue);
      _new_voucher = _new_voucher.Replace("@STR_JAVASCRIPT", "<script type='text/javascript'>$");

      VoucherHTML = _new_voucher;
    } // ReplaceCurrencySimbol
  }// class Voucher




  public partial class OperationVoucherParams
  {
    public enum VOUCHER_CATEGORY
    {
      OTHERS = 0,
      CASHIER = 1,
      GAMING_TABLE = 2,
      CARD = 3,
      RECEPTION = 4,
      VOUCHER_AMOUNT = 5,
      // Older names of OTHERS that callers still use
      OTHER = OTHERS,
      GENERAL = OTHERS,
    }

    // OVP_QUESTION of OPERATION_VOUCHER_PARAMETERS: whether a voucher prints always or on request, and the question
    public enum VOUCHER_QUESTION_MODE
    {
      ALWAYS_PRINT_NO_QUESTION = 0,
      ALWAYS_PRINT_1_QUESTION = 1,
      PRINT_ON_REQUEST = 2,
      ALWAS_PRINT_ON_REQUEST = 3,
    }

    public enum VOUCHER_QUESTION_TYPE
      {
          NO_QUESTION         = 0,
          MAKE_QUESTION       = 1,
          BLOCK_NO_QUESTION   = 2,
          BLOCK_MAKE_QUESTION = 3,
      }

    public partial class VoucherParameters
    {
      public bool Generate;
      public bool Print;
      public bool Reprint;
      public int PrintCopy;
      public bool Question;
      public bool QuestionEnabled;
      public string Description;
      public VOUCHER_CATEGORY Category;

      public VoucherParameters(bool Generate, bool Reprint, int PrintCopy, bool Question, bool QuestionEnabled, string Description)
      {
        this.Generate    = Generate;
        // Print is derived from the copy count, so zero or a negative copy count means the voucher
        // is not printed.
        this.Print       = PrintCopy > 0;
        this.Reprint     = Reprint;
        this.PrintCopy   = PrintCopy;
        this.Question    = Question;
        this.QuestionEnabled = QuestionEnabled;
        this.Description = Description;
        this.Category = VOUCHER_CATEGORY.OTHERS;
      }

      public VoucherParameters(bool Generate, bool Reprint, int PrintCopy, bool Question, bool QuestionEnabled, string Description, VOUCHER_CATEGORY Category)
      {
        this.Generate = Generate;
        this.Print = PrintCopy > 0;
        this.Reprint = Reprint;
        this.PrintCopy = PrintCopy;
        this.Question = Question;
        this.QuestionEnabled = QuestionEnabled;
        this.Description = Description;
        this.Category = Category;
      }
    }
  }
}
