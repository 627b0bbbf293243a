// InSessionAction: what Trx_UpdateAccountInSession does with the account's in-session amounts.
namespace WELVOLIA.Common
{
  public enum InSessionAction
  {
    StartSession = 0,
    EndSession = 1,
  } // InSessionAction
}
