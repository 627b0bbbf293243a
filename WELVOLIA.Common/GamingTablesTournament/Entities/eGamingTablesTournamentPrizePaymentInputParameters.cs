/*
 * Bundles the inputs for paying or undoing a prize payment: tournament, card, operation id,
 * currency exchange, payment order, cashier session and an optional undo operation id.
 */
using System;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentPrizePaymentInputParameters
    {
        public Int64 TournamentId { get; set; }
        public CardData Card {get;set;}
        public Int64 OperationId { get;set;}
        public CurrencyExchangeResult ExchangeResult { get; set; }
        public PaymentOrder PaymentOrder { get; set; }
        public CashierSessionInfo CashierSession { get; set; }
        public Int64? UndoOperationId { get; set; }
    }
}
