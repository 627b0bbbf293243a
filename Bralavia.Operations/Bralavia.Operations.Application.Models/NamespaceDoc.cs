// Declares the namespace Bralavia.Operations.Application.Models that Cage_gui.5, HotSeatBusinessLogic, OperationUndo.5 import; they use no type of it.
namespace Bralavia.Operations.Application.Models
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
