namespace WELVOLIA.Common.TableUtilities
{
  // The namespace that 006's MexicoRoute/MoneyCollectionDAO.cs names in a using line; nothing of it is used yet.
}
