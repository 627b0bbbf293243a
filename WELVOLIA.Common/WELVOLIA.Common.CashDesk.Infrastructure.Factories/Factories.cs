namespace WELVOLIA.Common.CashDesk.Infrastructure.Factories
{
  // The namespace that 006's WELVOLIA/CommonA/TerminalDraw/TerminalDraw.cs names in a using line; nothing of it is used yet.
}
