// AccountPromotion (part): CurrentUserUpdatingPromotion, the GUI user on whose behalf the promotions are being updated;
// Trx_CancelPromotion hands it to the TITO ticket undo of a promotion cancelled by the player. The program that
// updates the promotions sets it (0 until then: no user).
using System;

namespace WELVOLIA.Common
{
  public partial class AccountPromotion
  {
    public static Int32 CurrentUserUpdatingPromotion { get; set; }
  } // AccountPromotion
}
