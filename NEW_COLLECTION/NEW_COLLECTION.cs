// The new money collection form's types that the cage code shares (the form itself is in the cashier GUI):
// one detail row of a money collection, a bill denomination or a ticket.
using System;
using Bralavia.Enums;
using WELVOLIA.Common;

public partial class NEW_COLLECTION
{
  public struct TYPE_MONEY_COLLECTION_DETAILS
  {
    public Int64 money_collection_id;
    public Int16 type;
    public CageCurrencyType currency_type;
    public Decimal bill_denomination;
    public Decimal bill_real_count;
    public Decimal bill_theoretical_count;
    public Decimal bill_real_vs_theo_count_diff;
    public Decimal coin_total_from_terminals;
    public Int64 ticket_id;
    public Int64 ticket_validation_number;
    public String ticket_validation_number_formatted;
    public Int32 ticket_validation_type;
    public Int32 ticket_type;
    public TITO_TICKET_STATUS ticket_status;
    public Double ticket_amount;
    public Decimal ticket_amount_issue;
    public String ticket_currency_issue;
    public String ticket_terminal_expected;
    public Int64 ticket_cage_movement_id;
    public Int64 ticketd_collected_money_collection;
  } // TYPE_MONEY_COLLECTION_DETAILS
} // NEW_COLLECTION
