namespace WELVOLIA.Common.CashierSessions
{
  // The namespace that 006's MexicoRoute/TerminalCollectRefill.cs names in a using line; nothing of it is used yet.
}
