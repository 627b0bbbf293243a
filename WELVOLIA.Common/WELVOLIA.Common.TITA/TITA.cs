namespace WELVOLIA.Common.TITA
{
  // A namespace that files of the library name in using lines (TypeValidator.cs, CurrencyDenomination.cs, ...).
}
