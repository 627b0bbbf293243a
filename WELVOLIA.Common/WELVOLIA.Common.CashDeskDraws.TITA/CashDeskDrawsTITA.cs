namespace WELVOLIA.Common.CashDeskDraws.TITA
{
  // A namespace that first-commit files name in using lines (TypeValidator.cs, CurrencyDenomination.cs, ...).
}
