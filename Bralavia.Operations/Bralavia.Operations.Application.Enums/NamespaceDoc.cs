// Declares the namespace Bralavia.Operations.Application.Enums that CashierDocs imports; it uses no type of it.
namespace Bralavia.Operations.Application.Enums
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
