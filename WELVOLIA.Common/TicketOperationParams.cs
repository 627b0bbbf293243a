/*
 * Two value structs for a ticket operation. ParamsTicketOperation gathers the inputs and results
 * of one operation. OutParamsTicketOperation holds the output of each sub-operation and is kept in
 * the out_ticket_operations list. The in_ and out_ prefixes group fields by name into inputs and
 * outputs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using Bralavia.Vouchers.Application.Common.VoucherBusinessLogic;

namespace WELVOLIA.Common
{
  public struct OutParamsTicketOperation
  {
    public Boolean CreaditAllowedReached;
    /// <summary>
    /// An untyped ArrayList kept beside the typed TicketList; its items must be cast when they are
    /// read.
    /// </summary>
    public ArrayList VoucherList;
    public List<Ticket> TicketList;
    public Int64 operation_id;
  }

  public struct ParamsTicketOperation
  {
    public TITO_TICKET_TYPE ticket_type;
    public Currency out_cash_amount;
    public CardData in_account;
    public Int64 out_promotion_id;
    public Int64 out_account_promo_id;
    /// <summary>
    /// The amounts ending in _0 and _1 each pair with the currency string of the same suffix.
    /// </summary>
    public Currency in_cash_amt_0;
    public String in_cash_cur_0;
    public Currency in_cash_amount;
    public Currency in_cash_amt_1;
    public String in_cash_cur_1;
    public Currency max_devolution;
    public Form in_window_parent;
    public Int64 out_operation_id;
    /// <summary>
    /// This list, like the other reference fields, is null in a default struct until a caller
    /// creates it.
    /// </summary>
    public List<OutParamsTicketOperation> out_ticket_operations;
    public CashierSessionInfo session_info;
    public Boolean check_redeem;
    public Boolean bank_transfer_redeem;
    public Int64 terminal_id;
    public WithholdData withhold;
    public PaymentOrder payment_order;
    public Currency cash_redeem_total_paid;
    public List<VoucherValidationNumber> validation_numbers;
    public Boolean is_apply_tax;
    public Int64 AccountOperationReasonId;
    public String AccountOperationComment;
    public Int64 cashier_terminal_id;
    public TerminalTypes terminal_types;
    public Boolean is_swap;
    public TITO_TERMINAL_TYPE tito_terminal_types;
    public Currency OutTaxToApply;
    public Int64 last_action_cashier_terminal_id;
    public TITO_TERMINAL_TYPE last_action_cashier_terminal_type;
    public Boolean withoutTickets;
    public Boolean is_gross_amount;
    public Boolean is_creation_external_source;
  }
}
