// Declares the namespace Bralavia.Operations.Application.DataAccess.Operations that CountRBusinessLogic imports; it uses no type of it.
namespace Bralavia.Operations.Application.DataAccess.Operations
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
