// Declares the namespace Bralavia.BlackList.Application that OperationUndo imports; it uses no type of it.
namespace Bralavia.BlackList.Application
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
