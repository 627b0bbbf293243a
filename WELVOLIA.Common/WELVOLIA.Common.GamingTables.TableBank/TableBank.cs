namespace WELVOLIA.Common.GamingTables.TableBank
{
  // The namespace that Misc.cs names in a using line.
}
