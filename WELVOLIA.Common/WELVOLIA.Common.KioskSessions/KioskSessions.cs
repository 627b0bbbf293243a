namespace WELVOLIA.Common.KioskSessions
{
  // The namespace that Misc.cs names in a using line.
}
