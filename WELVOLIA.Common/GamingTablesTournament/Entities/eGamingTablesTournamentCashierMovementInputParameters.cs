/*
 * Bundles the cashier-side inputs for an enrollment or rebuy movement: card, currency exchange
 * result and type, payment order, cashier session and the account balance before the operation.
 */
using Bralavia.Enums;

namespace WELVOLIA.Common.GamingTablesTournament.Entities
{
    public class eGamingTablesTournamentCashierMovementInputParameters
    {
        public CardData CardData {get;set;}
        public CurrencyExchangeResult ExchangeResult {get;set;}
        public PaymentOrder PaymentOrder {get;set;}
        public CashierSessionInfo CashierSession {get;set;}
        public MultiPromos.AccountBalance AccountBalanceBeforeOperation {get;set;}
        public CurrencyExchangeType CurrencyExchangeType {get;set;}

    }
}
