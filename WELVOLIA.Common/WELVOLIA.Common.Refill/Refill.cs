namespace WELVOLIA.Common.Refill
{
  // The namespace that 006's Misc.cs names in a using line.
}
