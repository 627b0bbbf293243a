namespace WELVOLIA.Common.CashDesk.Infrastructure.Factories
{
  // The namespace that TerminalDraw.cs names in a using line; nothing of it is used yet.
}
