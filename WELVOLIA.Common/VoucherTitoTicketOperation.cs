//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherTitoTicketOperation.cs
// 
//   DESCRIPTION: Class to generate Tickets operation Voucher.
// 
//-------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using WELVOLIA.Common.TITO;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Voucher that lists the TITO tickets affected by one operation. It has a title, a heading above
  /// the ticket rows and an optional note below them, and the operation code and the discard flag
  /// choose all three.
  /// </summary>
  public class VoucherTitoTicketOperation : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Chains to the main constructor with OperationId 0.
    /// </summary>
    public VoucherTitoTicketOperation(String[] VoucherAccountInfo, OperationCode OperationCode, Boolean IsDiscardOperation, List<VoucherValidationNumber> ValidationNumbers, PrintMode Mode, SqlTransaction SQLTransaction, Ticket Ticket = null)
      : this(0, VoucherAccountInfo, OperationCode, IsDiscardOperation, ValidationNumbers, Mode, SQLTransaction, Ticket) { }

    /// <summary>
    /// From the data VoucherTitoTicketOperationFactory fills; the voucher ticket carries only the
    /// created terminal name, which is all the machine void line reads.
    /// </summary>
    public VoucherTitoTicketOperation(Bralavia.Vouchers.Application.VoucherBusinessLogics.Dtos.VoucherTitoTicketOperationDto VoucherInformation, SqlTransaction SQLTransaction)
      : this(VoucherInformation.OperationId, VoucherInformation.VoucherAccountInfo, VoucherInformation.OperationCode, VoucherInformation.IsDiscardOperation,
             VoucherInformation.ValidationNumbers, VoucherInformation.Mode, SQLTransaction,
             VoucherInformation.Ticket == null ? null : new Ticket { CreatedTerminalName = VoucherInformation.Ticket.CreatedTerminalName }) { }

    /// <summary>
    /// First works out the title, heading and note in a switch, then loads the template and writes
    /// them. For cashout, reprint, ticket-in and discarded promo operations the switch reads
    /// ValidationNumbers[0], so those codes need a list with at least one entry.
    /// </summary>
    public VoucherTitoTicketOperation(Int64 OperationId, String[] VoucherAccountInfo, OperationCode OperationCode, Boolean IsDiscardOperation, List<VoucherValidationNumber> ValidationNumbers, PrintMode Mode, SqlTransaction SQLTransaction, Ticket Ticket = null)
      : base(OperationId, Mode, SQLTransaction)
    {
      // These hold the title, the heading above the rows and the note below them. All three start
      // empty, so any of them that a case does not set stays blank.
      String _ticket_tito_operation;
      String _message_complement;
      String _message_info;

      _ticket_tito_operation = String.Empty;
      _message_complement = String.Empty;
      _message_info = String.Empty;

			// A discard puts the voiding label and ": " in front of the operation name that the
			// switch appends. For example, a discarded offline ticket gives "<voiding>: <offline
			// ticket>".
			if (IsDiscardOperation)
      {
        _ticket_tito_operation += Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_VOIDING") + ": ";
      }

      switch (OperationCode)
      {
        // Only the first ticket's type and amount shape these texts. A non-redeemable promo ticket
        // gets the non-redeemable note and the voided heading; any other type gets the redeemed
        // note and the redeemed heading.
        case OperationCode.TITA_TICKET_CASHOUT:

          _ticket_tito_operation += Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_OFFLINE_TICKET");

          if (ValidationNumbers[0].TicketType == TITO_TICKET_TYPE.PROMO_NONREDEEM)
          {
            _message_info = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_NR", ValidationNumbers[0].Amount);
            _message_complement = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS_VOIDED");
          }
          else
          {
            _message_info = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_REDEEMED", ValidationNumbers[0].Amount);
            _message_complement = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS_REDEEMED");
          }

          break;

        // A reissue always uses the voided heading; only the note depends on the first ticket's
        // type.
        case OperationCode.TITA_TICKET_CASHOUT_REPRINT:

          _ticket_tito_operation += Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_REISSUE_TICKET");
          _message_complement = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS_VOIDED");

          if (ValidationNumbers[0].TicketType == TITO_TICKET_TYPE.PROMO_NONREDEEM)
          {
            _message_info = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_NR", ValidationNumbers[0].Amount);            
          }
          else
          {
            _message_info = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_RE", ValidationNumbers[0].Amount);            
          }

          break;

        // Promo tickets get a note only when they are discarded. That note is built from
        // ValidationNumbers.Count and the first ticket's amount. Without a discard the note stays
        // empty, so the info block further down is skipped.
        case OperationCode.TITA_TICKET_PROMO:

          _ticket_tito_operation += Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_PROMO_TICKET");

          if (IsDiscardOperation)
          {
            _message_complement = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS_VOIDED");
            if (ValidationNumbers[0].TicketType == TITO_TICKET_TYPE.PROMO_NONREDEEM)
            {
              _message_info = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_NR_NUM", ValidationNumbers.Count, ValidationNumbers[0].Amount);              
            }
            else
            {
              _message_info = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_MSG_INFO_RE_NUM", ValidationNumbers.Count, ValidationNumbers[0].Amount); 
            }
            
          }
          else
          {
            _message_complement = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS");
          }

          break;

        // The ticket-in note takes no arguments, so neither the count nor any amount appears in
        // it.
        case OperationCode.TITA_TICKET_IN:

          _ticket_tito_operation += Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKET_IN");
          _message_complement = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKETS_IN");
          if (ValidationNumbers[0].TicketType == TITO_TICKET_TYPE.PROMO_NONREDEEM)
          {
            _message_info = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKET_IN_MSG_INFO_NR_NUM");
          }
          else
          {
            _message_info = Resource.String("STR_VOUCHER_TITO_TICKET_OPERATION_TICKET_IN_MSG_INFO_RE_NUM"); 
          }

          break;
        // Machine void names the creating terminal in the heading only when a Ticket is passed.
        // Without a Ticket the heading stays empty. The note is always cleared, so no info block
        // follows the rows.
        case OperationCode.TITA_TICKET_TMPO_CANCEL_VOID:

          _ticket_tito_operation += Resource.String("STR_VOUCHER_TITO_MACHINE_TICKET_VOID_TITLE");

          if (Ticket != null)
          {
              _message_complement = Resource.String("STR_VOUCHER_TITO_MACHINE_TICKET_MACHINE_TITLE", Ticket.CreatedTerminalName);
          }
          
          _message_info = "";
          break;
        // Any other code is logged and the constructor returns before the template is loaded, so
        // none of the voucher's slots are filled.
        default:
          {
            Bralavia.Logger.Log.Error("VoucherTitoTicketOperation. OperationCode not valid: " + OperationCode.ToString());
            return;
          }
      }

      //Declarations
      LoadVoucher("VoucherTitoTicketOperation");

      // The title is written after LoadVoucher, like every other fill in this constructor.
      this.AddString("STR_VOUCHER_TITO_TICKET_OPERATION", _ticket_tito_operation);

      //Load resources
      LoadVoucherGeneralData(true, false);

      //Load information
      AddMultipleLineString("VOUCHER_ACCOUNT_INFO", VoucherAccountInfo);

      // With a null list the slot is set to an empty string and no rows print.
      if (ValidationNumbers != null)
      {
        //Prepare list of ticket number & value.
        String _validationNumbers_values;


        // The heading forms the first table row, in a single cell.
        _validationNumbers_values = "<tr><td><p>";
        _validationNumbers_values += _message_complement;
        _validationNumbers_values += "</p></td></tr>";

        // Each pass appends a row containing two markers and replaces them straight away. Earlier
        // rows have already lost their markers, so Replace on the whole string only changes the
        // new row. With two tickets, the second pass finds exactly one @VALIDATION_NUMBER and one
        // @VALUE.
        for (Int32 i = 0; i < ValidationNumbers.Count; i++)
        {
          // xxxxxxxxxxxxxxxxxxxxxxxxxx    xxxxx.xx
          _validationNumbers_values += "<tr>";
          _validationNumbers_values += "<td align=\"left\"  width=\"75%\">@VALIDATION_NUMBER</td>";
          _validationNumbers_values += "<td align=\"right\" width=\"25%\">@VALUE</td>";
          _validationNumbers_values += "</tr>";

          // ValidationNumberManager formats the number using the ticket's validation type cast to
          // Int32. The two true flags are passed as given.
          _validationNumbers_values = _validationNumbers_values.Replace("@VALIDATION_NUMBER",
                                              WELVOLIA.CommonA.TITO.ValidationNumberManager.FormatValidationNumber(
                                                                      ValidationNumbers[i].ValidationNumber,
                                                                      (Int32)ValidationNumbers[i].ValidationType,
                                                                      true,
                                                                      true));
          // The amount text is HTML-encoded before it goes into the right-hand cell.
          _validationNumbers_values = _validationNumbers_values.Replace("@VALUE",
                                              System.Web.HttpUtility.HtmlEncode(ValidationNumbers[i].Amount.ToString()));
        }
        // A blank row separates the ticket list from whatever follows.
        _validationNumbers_values += "<tr><td>&nbsp;</td></tr>";

        // When present, the note sits between blank rows in a cell that spans both columns.
        if (!string.IsNullOrEmpty(_message_info))
        {
          _validationNumbers_values += "<tr><td>&nbsp;</td></tr>";
          _validationNumbers_values += "<tr><td colspan=2><p>";
          _validationNumbers_values += _message_info;
          _validationNumbers_values += "</p></td></tr>";
          _validationNumbers_values += "<tr><td>&nbsp;</td></tr>";
        }

        SetParameterValue("@VALIDATION_NUMBERS", _validationNumbers_values);
      }
      else
      {
        SetParameterValue("@VALIDATION_NUMBERS", "");
      }
    }
  }
}
