namespace WELVOLIA.Common.TableUtilities
{
  // The namespace that MoneyCollectionDAO.cs names in a using line; nothing of it is used yet.
}
