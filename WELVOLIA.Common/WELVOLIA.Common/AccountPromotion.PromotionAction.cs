// AccountPromotion (part): PromotionAction, what a system action does to one account promotion row, writing its
// account and cashier movements and giving back the balance it moved. Nested in AccountPromotion, as its callers
// name it (AccountsRedeem, TITO Utils: new AccountPromotion.PromotionAction(...); AccountPromotion itself unqualified).
using System;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion
  {
    public delegate Boolean PromotionAction(DataRow AccountPromotion, AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements,
                                            String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx);
  } // AccountPromotion
}
