namespace WELVOLIA.Common.CashierSessions
{
  // The namespace that TerminalCollectRefill.cs names in a using line; nothing of it is used yet.
}
