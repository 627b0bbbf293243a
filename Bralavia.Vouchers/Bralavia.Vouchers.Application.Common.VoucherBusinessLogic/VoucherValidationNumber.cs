using System;
using WELVOLIA.Common;

namespace Bralavia.Vouchers.Application.Common.VoucherBusinessLogic
{
  // A ticket validation number as the voucher library carries it; converts both ways with the
  // cashier's WELVOLIA.Common.VoucherValidationNumber, whose formatting it uses.
  public class VoucherValidationNumber
  {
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

    public static String GetFormatedValidationNumber(Int64 ValidationNumber)
    {
      return WELVOLIA.Common.VoucherValidationNumber.GetFormatedValidationNumber(ValidationNumber);
    } // GetFormatedValidationNumber

    public static implicit operator VoucherValidationNumber(WELVOLIA.Common.VoucherValidationNumber Origin)
    {
      if (Origin == null)
      {
        return null;
      }

      return new VoucherValidationNumber()
      {
        ValidationNumber = Origin.ValidationNumber,
        ValidationNumberFormatted = Origin.ValidationNumberFormatted,
        Amount = Origin.Amount,
        ValidationType = Origin.ValidationType,
        TicketType = Origin.TicketType,
        CreatedTerminalName = Origin.CreatedTerminalName,
        CreatedPlaySessionId = Origin.CreatedPlaySessionId,
        CreatedAccountId = Origin.CreatedAccountId,
        TicketId = Origin.TicketId,
        CreatedTerminalType = Origin.CreatedTerminalType,
        SequenceId = Origin.SequenceId,
        VenueId = Origin.VenueId,
        IsGrossAmount = Origin.IsGrossAmount
      };
    }

    public static implicit operator WELVOLIA.Common.VoucherValidationNumber(VoucherValidationNumber Origin)
    {
      if (Origin == null)
      {
        return null;
      }

      return new WELVOLIA.Common.VoucherValidationNumber()
      {
        ValidationNumber = Origin.ValidationNumber,
        ValidationNumberFormatted = Origin.ValidationNumberFormatted,
        Amount = Origin.Amount,
        ValidationType = Origin.ValidationType,
        TicketType = Origin.TicketType,
        CreatedTerminalName = Origin.CreatedTerminalName,
        CreatedPlaySessionId = Origin.CreatedPlaySessionId,
        CreatedAccountId = Origin.CreatedAccountId,
        TicketId = Origin.TicketId,
        CreatedTerminalType = Origin.CreatedTerminalType,
        SequenceId = Origin.SequenceId,
        VenueId = Origin.VenueId,
        IsGrossAmount = Origin.IsGrossAmount
      };
    }
  } // VoucherValidationNumber
}
