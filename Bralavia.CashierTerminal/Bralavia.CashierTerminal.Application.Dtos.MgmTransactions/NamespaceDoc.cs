// Declares the namespace Bralavia.CashierTerminal.Application.Dtos.MgmTransactions that OperationUndo.4 imports; it uses no type of it.
namespace Bralavia.CashierTerminal.Application.Dtos.MgmTransactions
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
