// Declares the namespace Bralavia.Operations.Domain.Models.Enums that CashierDocs imports; it uses no type of it.
namespace Bralavia.Operations.Domain.Models.Enums
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
