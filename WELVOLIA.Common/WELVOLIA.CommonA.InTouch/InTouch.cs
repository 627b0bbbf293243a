namespace WELVOLIA.CommonA.InTouch
{
  // The namespace that 006's WELVOLIA/CommonA/TerminalDraw/TerminalDraw.cs names in a using line; nothing of it is used yet.
}
