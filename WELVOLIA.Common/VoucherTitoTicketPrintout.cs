//------------------------------------------------------------------------------
// 
//   MODULE NAME: VoucherTitoTicketPrintout.cs
// 
//   DESCRIPTION: Class to generate Tickets Printout Voucher.
// 
//-------------------------------------------------------------

using System;
using System.Data.SqlClient;
using WELVOLIA.Common.TITO;
using Bralavia.Enums;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Voucher laid out as a printed TITO ticket. It fills the header, info and footer slots of the
  /// "VoucherTitoTicket" template.
  /// </summary>
  public class VoucherTitoTicketPrintout : WELVOLIA.CommonA.Voucher
  {
    /// <summary>
    /// Chains to the main constructor with OperationId 0.
    /// </summary>
    public VoucherTitoTicketPrintout(String[] VoucherAccountInfo, Int64 TicketId, String ValidationNumber, Currency Amount, DateTime CreatedDateTime, DateTime ExpirationDateTime,
                                     Number PromotionId, String MrvFontPath, PrintMode Mode, SqlTransaction SQLTransaction)
      : this(0, VoucherAccountInfo, TicketId, ValidationNumber, Amount, CreatedDateTime, ExpirationDateTime, PromotionId, MrvFontPath, Mode, SQLTransaction) { }

    /// <summary>
    /// Sets the movement values, loads the template and general data, then fills each ticket slot.
    /// The created and expiry times are added with DateTime's default text, and Amount is printed
    /// under the quantity label.
    /// </summary>
    public VoucherTitoTicketPrintout(Int64 OperationId, String[] VoucherAccountInfo, Int64 TicketId, String ValidationNumber, Currency Amount, DateTime CreatedDateTime, DateTime ExpirationDateTime,
                                     Number PromotionId, String MrvFontPath, PrintMode Mode, SqlTransaction SQLTransaction)
      : base(OperationId, Mode, SQLTransaction)
    {
      // The movement type and the ticket id as sequence are set before the template is loaded.
      SetValue("CV_TYPE", CASHIER_MOVEMENT.TITO_TICKET_PRINTOUT);
      SetValue("CV_SEQUENCE", TicketId);

      //Declarations
      LoadVoucher("VoucherTitoTicket");

      //Load information
      LoadVoucherGeneralData(true, false);

      // The font path is wrapped in single quotes before it goes into the template.
      SetParameterValue("@URL_TICKET_MRV_FONT", "'" + MrvFontPath + "'");
      SetParameterValue("@VOUCHER_TICKET_HEADER_1", "xINSERT THIS SIDE UP");
      SetParameterValue("@VOUCHER_TICKET_HEADER_2", "xUnreadable header text goes here");


      // The ticket id is printed as it is, apart from the validation number, which appears with
      // the ticket number label in the third info slot.
      SetParameterValue("@VOUCHER_TICKET_INFO_1", TicketId.ToString());
      SetParameterValue("@VOUCHER_TICKET_INFO_2", "xGAMING VOUCHER");

      // Ticket Number
      SetParameterValue("@VOUCHER_TICKET_INFO_3", Resource.String("STR_VOUCHER_CARD_DRAW_TICKET_NUMBER") + ":&nbsp;" + ValidationNumber);

      // Created DateTime & Expiration DateTime
      SetParameterValue("@VOUCHER_TICKET_INFO_4", Resource.String("STR_UC_TICKET_CREATED_AT") + ":&nbsp;" + CreatedDateTime
                                                  + "&nbsp;&nbsp;" + Resource.String("STR_VOUCHER_CARD_ADD_PROMOTION_EXPIRED_DATE") + ":&nbsp;" + ExpirationDateTime);

      SetParameterValue("@VOUCHER_TICKET_INFO_5", "xInstructions on how to use this ticket go here here and here");

      // Ticket Quantity
      SetParameterValue("@VOUCHER_TICKET_INFO_6", Resource.String("STR_UC_TICKET_QUANTITY") + ":&nbsp;" + Amount.ToString());

      SetParameterValue("@VOUCHER_TICKET_INFO_7", "xUnreadable text goes here. TDB");

      SetParameterValue("@VOUCHER_TICKET_FOOTER_1", "xCompany info 3 here");
      SetParameterValue("@VOUCHER_TICKET_FOOTER_2", "xCompany info 2 here");
      SetParameterValue("@VOUCHER_TICKET_FOOTER_3", "xCompany info 1 here");
      SetParameterValue("@VOUCHER_TICKET_FOOTER_4", "xINSERT THIS SIDE UP");
    }
  }
}
