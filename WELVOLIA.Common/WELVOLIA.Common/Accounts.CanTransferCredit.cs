// Accounts.CanTransferCredit: whether an account may hand its redeemable credit over to another account
// (the check DB_TransferAllRedeemableCredit and CardData.CanTransferCredit make on the source account).
namespace WELVOLIA.Common
{
  public partial class Accounts
  {
    //------------------------------------------------------------------------------
    // PURPOSE : Checks the source account of a credit transfer, in order: it is not playing (logged
    //           in a terminal or with an open play session), it has redeemable credit to move, and
    //           it holds no non-redeemable promotion credit (the transfer cancels those).
    //
    // RETURNS : SOURCE_ACCOUNT_IN_GAME, TARGET_ACCOUNT_HAVE_NO_CREDIT (nothing to transfer),
    //           SOURCE_ACCOUNT_HAVE_PROMO or OK.
    //
    public static TRANSFER_CREDIT_RESULT CanTransferCredit(CardData SourceCard)
    {
      if (SourceCard.IsLoggedIn || SourceCard.CurrentPlaySession.PlaySessionId > 0)
      {
        return TRANSFER_CREDIT_RESULT.SOURCE_ACCOUNT_IN_GAME;
      }

      if (SourceCard.AccountBalance.TotalRedeemable <= 0)
      {
        return TRANSFER_CREDIT_RESULT.TARGET_ACCOUNT_HAVE_NO_CREDIT;
      }

      if (SourceCard.AccountBalance.PromoNotRedeemable > 0)
      {
        return TRANSFER_CREDIT_RESULT.SOURCE_ACCOUNT_HAVE_PROMO;
      }

      return TRANSFER_CREDIT_RESULT.OK;
    } // CanTransferCredit
  } // Accounts
}
