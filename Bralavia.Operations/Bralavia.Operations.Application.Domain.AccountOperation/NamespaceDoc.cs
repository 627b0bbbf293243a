// Declares the namespace Bralavia.Operations.Application.Domain.AccountOperation that OperationUndo.4 imports; it uses no type of it.
namespace Bralavia.Operations.Application.Domain.AccountOperation
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
