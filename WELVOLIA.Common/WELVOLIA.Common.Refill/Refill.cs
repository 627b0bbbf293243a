namespace WELVOLIA.Common.Refill
{
  // The namespace that Misc.cs names in a using line.
}
