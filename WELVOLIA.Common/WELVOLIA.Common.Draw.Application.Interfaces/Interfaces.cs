namespace WELVOLIA.Common.Draw.Application.Interfaces
{
  // The namespace that TerminalDraw.cs names in a using line; nothing of it is used yet.
}
