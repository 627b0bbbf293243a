// Declares the namespace Bralavia.Operations.Application.Interfaces.Operations that CashierTransferCancel, CashierTransferSend import; they use no type of it.
namespace Bralavia.Operations.Application.Interfaces.Operations
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
