namespace WELVOLIA.Common.CashDeskDraws.TITA
{
  // A namespace that files of the library name in using lines (TypeValidator.cs, CurrencyDenomination.cs, ...).
}
