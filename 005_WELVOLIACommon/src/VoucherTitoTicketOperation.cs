/*
 * Builds the voucher for a TITO ticket operation. First a switch on the operation code chooses
 * three texts: the title, the caption above the ticket list, and an optional unsigned note. Only
 * after that is the template loaded and the title and account lines filled. The validation numbers
 * are then turned into HTML table rows that replace the @VALIDATION_NUMBERS parameter. An unknown
 * operation code is logged, and the constructor returns before any template is loaded.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;

  public class VoucherTitoTicketOperation : Voucher
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="VoucherAccountInfo"></param>
    /// <param name="OperationCode"></param>
    /// <param name="Mode"></param>
    /// <param name="SQLTransaction"></param>
    /// <param name="IsDiscardOperation"></param>
    /// <param name="ValidationNumbers">List of the validation numbers</param>
    public VoucherTitoTicketOperation(string[] VoucherAccountInfo, OperationCode OperationCode, Boolean IsDiscardOperation, List<VoucherValidationNumber> ValidationNumbers, PrintMode Mode, System.Data.SqlClient.SqlTransaction SQLTransaction, Ticket Ticket = null)
      : base(Mode, SQLTransaction)
    {
      string _validation_number_message;
      string _str_operation_title;
      string _str_ticket_count;      
      String _str_unsigned_operation_text;

      _str_operation_title = string.Empty;
      _str_ticket_count = string.Empty;
      _str_unsigned_operation_text = string.Empty;
      
      // For a discard, the "voiding" prefix and ": " go before the operation title, so the result
      // reads like "<voiding>: <operation>".
      if (IsDiscardOperation)
      {
        _str_operation_title = _str_operation_title + Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_VOIDING") + ": ";
      }

      // Each case sets the title suffix, the caption and the unsigned note; most cases then choose
      // wording from the ticket type of the first validation number.
      switch (OperationCode)
      {
        case OperationCode.TITO_OFFLINE:

          _str_operation_title = _str_operation_title + Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_OFFLINE_TICKET");

          // This branch reads ValidationNumbers[0], so offline operations need a non-null,
          // non-empty list.
          if (ValidationNumbers[0].TicketType == TITO_TICKET_TYPE.PROMO_NONREDEEM)
          {
            _str_unsigned_operation_text = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_NR", ValidationNumbers[0].Amount);
            _str_ticket_count = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS_VOIDED");
          }
          else
          {
            _str_unsigned_operation_text = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_REDEEMED", ValidationNumbers[0].Amount);
            _str_ticket_count = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS_REDEEMED");
          }

          break;

        case OperationCode.TITO_REISSUE:

          _str_operation_title = _str_operation_title + Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_REISSUE_TICKET");

          _str_ticket_count = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS_VOIDED");

          // The caption is always the voided one here; only the note depends on whether the first
          // ticket is non-redeemable promo.
          if (ValidationNumbers[0].TicketType == TITO_TICKET_TYPE.PROMO_NONREDEEM)
          {
            _str_unsigned_operation_text = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_NR", ValidationNumbers[0].Amount);
          }
          else
          {
            _str_unsigned_operation_text = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_RE", ValidationNumbers[0].Amount);
          }

          break;

        case OperationCode.PROMOTION:

          _str_operation_title = _str_operation_title + Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_PROMO_TICKET");

          // Only a discarded promotion gets a note, and it is built from the list count and the
          // first amount, so it needs at least one entry. For example, three tickets give count 3
          // and the first ticket's amount.
          if (IsDiscardOperation)
          {
            _str_ticket_count = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS_VOIDED");

            if (ValidationNumbers[0].TicketType == TITO_TICKET_TYPE.PROMO_NONREDEEM)
            {
              _str_unsigned_operation_text = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_NR_NUM", ValidationNumbers.Count, ValidationNumbers[0].Amount);
            }
            else
            {
              _str_unsigned_operation_text = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_RE_NUM", ValidationNumbers.Count, ValidationNumbers[0].Amount);
            }
          }
          else
          {
            // A non-discarded promotion leaves the note empty, so no note block is printed.
            _str_ticket_count = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS");
          }

          break;

        case OperationCode.TITO_TICKET_VALIDATION:

          _str_operation_title = _str_operation_title + Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKET_IN");

          _str_ticket_count = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS_IN");

          // Ticket-in notes take no format arguments; only the first ticket's type picks the
          // wording.
          if (ValidationNumbers[0].TicketType == TITO_TICKET_TYPE.PROMO_NONREDEEM)
          {
            _str_unsigned_operation_text = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKET_IN_MSG_INFO_NR_NUM");
          }
          else
          {
            _str_unsigned_operation_text = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKET_IN_MSG_INFO_RE_NUM");
          }

          break;

        case OperationCode.TITO_VOID_MACHINE_TICKET:

          _str_operation_title = _str_operation_title + Resource.String("STR_VOUCHER_TITO_MACHINE_TICKET_VOID_TITLE");

          // Ticket is optional; without it the caption stays empty and only the validation rows
          // print under the title.
          if (Ticket != null)
          {
            _str_ticket_count = Resource.String("STR_VOUCHER_TITO_MACHINE_TICKET_MACHINE_TITLE", Ticket.CreatedTerminalName);
          }

          // Voiding a machine ticket never has a note.
          _str_unsigned_operation_text = "";

          break;

        default:
          // The return skips LoadVoucher, so for an unknown code the voucher gets no template and
          // no parameters.
          Log.Error("VoucherTitoTicketOperation. OperationCode not valid: " + OperationCode.ToString());

          return;
      }

      LoadVoucher("VoucherTitoTicketOperation");

      AddString("STR_VOUCHER_TITO_TICKET_OPERATION", _str_operation_title);

      LoadVoucherGeneralData(true);

      // Each element of VoucherAccountInfo is given as its own line.
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // A null list gives an empty @VALIDATION_NUMBERS, but only the ticket-in, promotion-create
      // and machine-void branches avoid reading the list, so only those can reach this with null.
      if (ValidationNumbers != null)
      {
        _validation_number_message = "<tr><td><p>";
        _validation_number_message += _str_ticket_count;
        _validation_number_message += "</p></td></tr>";

        // Each pass appends a row with placeholders and replaces them at once. Earlier rows hold
        // no placeholders by then, so only the new row changes. For two tickets this gives the
        // caption row, two number/amount rows and then the spacer.
        for (int _idx = 0; _idx < ValidationNumbers.Count; _idx++)
        {
          _validation_number_message += "<tr>";
          _validation_number_message += "<td align=\"left\"  width=\"75%\">@VALIDATION_NUMBER</td>";
          _validation_number_message += "<td align=\"right\" width=\"25%\">@VALUE</td>";
          _validation_number_message += "</tr>";

          // The number is formatted by ValidationNumberManager from its value and its type cast to
          // Int32.
          _validation_number_message = _validation_number_message.Replace("@VALIDATION_NUMBER", WELVOLIA.Common.TITO.ValidationNumberManager.FormatValidationNumber(ValidationNumbers[_idx].ValidationNumber,
                                                                                                                                (Int32)ValidationNumbers[_idx].ValidationType, true, true));
          // The amount text is HTML-encoded before it goes into the markup.
          _validation_number_message = _validation_number_message.Replace("@VALUE", System.Web.HttpUtility.HtmlEncode(ValidationNumbers[_idx].Amount.ToString()));
        }

        // The spacer row always follows the list, even when the list is empty.
        _validation_number_message += "<tr><td>&nbsp;</td></tr>";

        // Mensaje no firmado
        if (!String.IsNullOrEmpty(_str_unsigned_operation_text))
        {
          _validation_number_message += "<tr><td>&nbsp;</td></tr>";
          _validation_number_message += "<tr><td colspan=2><p>";
          _validation_number_message += _str_unsigned_operation_text;
          _validation_number_message += "</p></td></tr>";
          _validation_number_message += "<tr><td>&nbsp;</td></tr>";
        }

        SetParameterValue("@VALIDATION_NUMBERS", _validation_number_message);
      }
      else 
      {
        SetParameterValue("@VALIDATION_NUMBERS", "");
      }
    }
  }
}
