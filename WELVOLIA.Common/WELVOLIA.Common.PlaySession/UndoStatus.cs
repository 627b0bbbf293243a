// UndoStatus: undo state of the operations a draw counts (the draw factories ask for None, the older UndoStatus number).
namespace WELVOLIA.Common.PlaySession
{
  public enum UndoStatus
  {
    None = 0,
  } // UndoStatus
}
