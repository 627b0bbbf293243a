/*
 * Holds the validation-number data of a ticket and fills the two validation placeholders of a
 * voucher template. Exactly one placeholder gets the 18-digit zero-padded number, or both are
 * cleared. Which one gets the number depends on the payment-ticket mode. An implicit conversion
 * builds the holder from a Ticket.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Utilities;
using Bralavia.Constants;
using Bralavia.Enums;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  //------------------------------------------------------------------------------
  // PURPOSE : Tickets data.
  //
  //  DESCRIPTION:
  //      - Defines all operations on voucher validation numbers 

  public class VoucherValidationNumber 
  {
    #region Attributes

    public Int64 ValidationNumber;
    public String ValidationNumberFormatted;
    public Currency Amount;
    public TITO_VALIDATION_TYPE ValidationType;
    public TITO_TICKET_TYPE TicketType;
    public String CreatedTerminalName;
    public Int64 CreatedPlaySessionId;
    public Int64 CreatedAccountId;
    public Int64 TicketId;
    public Int32 CreatedTerminalType;
    public Int64 SequenceId;
    public Int32 VenueId;

    public Boolean IsGrossAmount;

    #endregion

    #region Public Methods

    public static void SetTicketValidationNumberVariable(Voucher Voucher, Int64 ValidationNumber)
    {
      // Zero or negative values clear both placeholders, so no number is printed.
      if (ValidationNumber <= 0)
      {
        Voucher.SetParameterValue("@TICKETVALIDATIONNOBARCODE", String.Empty);
        Voucher.SetParameterValue("@TICKETVALIDATION", String.Empty);
      }
      else
      {
        // In PrintOnlyVoucher mode the number goes into @TICKETVALIDATION, and otherwise into
        // @TICKETVALIDATIONNOBARCODE. For example, 12345 is written as "000000000000012345". A
        // 19-digit value stays unpadded.
        if (PaymentTicket.GetPaymentTicketMode() == PaymentTicket.PaymentTicketMode.PrintOnlyVoucher)
        {
          Voucher.SetParameterValue("@TICKETVALIDATIONNOBARCODE", String.Empty);
          Voucher.SetParameterValue("@TICKETVALIDATION", GetFormatedValidationNumber(ValidationNumber));
        }
        else
        {
          Voucher.SetParameterValue("@TICKETVALIDATIONNOBARCODE", GetFormatedValidationNumber(ValidationNumber));
          Voucher.SetParameterValue("@TICKETVALIDATION", String.Empty);
        }
      }
    } // SetTicketValidationNumberVariable

    /// <summary>
    /// Clears both placeholders, with the same result as passing a value of zero or less.
    /// </summary>
    public static void SetTicketValidationNumberVariable(Voucher Voucher)
    {
      Voucher.SetParameterValue("@TICKETVALIDATIONNOBARCODE", String.Empty);
      Voucher.SetParameterValue("@TICKETVALIDATION", String.Empty);
    } // SetTicketValidationNumberVariable

    //------------------------------------------------------------------------------
    // PURPOSE : Returns the validation number with 18 characters and 0 padding.
    public static String GetFormatedValidationNumber(Int64 ValidationNumber)
    {
      // Used For Ticket Printing
      return ValidationNumber.ToString().PadLeft(18, '0');
    }

    /// <summary>
    /// A null ticket yields an empty object with default field values rather than null.
    /// ValidationNumberFormatted and SequenceId are never filled from the ticket.
    /// </summary>
    public static implicit operator VoucherValidationNumber(Ticket ticket)
    {
      if (null != ticket)
      {
        return new VoucherValidationNumber()
        {
          ValidationNumber = ticket.ValidationNumber,
          ValidationType = ticket.ValidationType,
          Amount = ticket.Amount,
          TicketType = ticket.TicketType,
          CreatedTerminalName = ticket.CreatedTerminalName,
          CreatedPlaySessionId = ticket.CreatedPlaySessionId,
          CreatedAccountId = ticket.CreatedAccountID,
          TicketId = ticket.TicketID,
          CreatedTerminalType = ticket.CreatedTerminalType,
          VenueId = ticket.VenueId,
          IsGrossAmount = ticket.IsGrossAmount
        };
      }

      return new VoucherValidationNumber();


    }
    #endregion
  }

}
