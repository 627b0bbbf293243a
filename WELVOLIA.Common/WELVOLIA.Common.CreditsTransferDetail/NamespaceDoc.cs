// Declares the namespace WELVOLIA.Common.CreditsTransferDetail that Cashier.4 imports; it uses no type of it.
namespace WELVOLIA.Common.CreditsTransferDetail
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
