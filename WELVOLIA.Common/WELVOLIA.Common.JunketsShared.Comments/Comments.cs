namespace WELVOLIA.Common.JunketsShared.Comments
{
  // The namespace that Misc.cs names in a using line.
}
