// Declares the namespace Bralavia.Operations.Application.Services that CashAmount imports; it uses no type of it.
namespace Bralavia.Operations.Application.Services
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
