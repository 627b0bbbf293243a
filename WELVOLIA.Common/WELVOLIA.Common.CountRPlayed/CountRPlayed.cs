namespace WELVOLIA.Common.CountRPlayed
{
  // The namespace that DataBase.cs names in a using line; no type of it is used.
}
