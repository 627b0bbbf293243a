namespace Bralavia.Database.FinancialSpace
{
  // A namespace that the IRS tax form files name in a using line.
}
