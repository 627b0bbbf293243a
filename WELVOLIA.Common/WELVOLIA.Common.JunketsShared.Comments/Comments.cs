namespace WELVOLIA.Common.JunketsShared.Comments
{
  // The namespace that 006's Misc.cs names in a using line.
}
