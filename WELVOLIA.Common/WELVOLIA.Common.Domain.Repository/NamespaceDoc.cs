// Declares the namespace WELVOLIA.Common.Domain.Repository that CashierTransferCancel, CashierTransferReceive import; they use no type of it.
namespace WELVOLIA.Common.Domain.Repository
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
