// Declares the namespace Bralavia.Operations.Application.Domain that OperationUndo.4 imports; it uses no type of it.
namespace Bralavia.Operations.Application.Domain
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
