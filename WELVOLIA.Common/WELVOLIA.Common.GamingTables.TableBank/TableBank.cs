namespace WELVOLIA.Common.GamingTables.TableBank
{
  // The namespace that 006's Misc.cs names in a using line.
}
