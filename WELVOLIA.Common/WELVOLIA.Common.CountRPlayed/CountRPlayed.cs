namespace WELVOLIA.Common.CountRPlayed
{
  // The namespace that 002's DataBase.cs names in a using line; no type of it is used.
}
