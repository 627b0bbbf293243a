// ShowDenominationsMode: how the cage shows money: the general param Cage.ShowDenominations (0 amounts only, 1 every denomination).
namespace Bralavia.Constants.Legacy.Cages
{
  public enum ShowDenominationsMode
  {
    AmountsOnly = 0,
    ShowAllDenominations = 1,
    BilllsAndCoins = 2,
    CoinsAndDenominations = 3,
    CoinsOnly = 4,
    ShowAll = 5,
    ShowHardcodedDenominations = 6
  } // ShowDenominationsMode
}
