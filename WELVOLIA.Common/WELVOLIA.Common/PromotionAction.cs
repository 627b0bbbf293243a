// PromotionAction: what a system action does to one account promotion row, writing its account and
// cashier movements and giving back the balance it moved.
using System;
using System.Data;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public delegate Boolean PromotionAction(DataRow AccountPromotion, AccountMovementsTable AccountMovements, CashierMovementsTable CashierMovements,
                                          String Details, out MultiPromos.PromoBalance PromoBalance, SqlTransaction Trx);
}
