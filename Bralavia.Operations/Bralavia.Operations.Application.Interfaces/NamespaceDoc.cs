// Declares the namespace Bralavia.Operations.Application.Interfaces that GamingTablePlaysSessionsImport, Handpays.6, OperationUndo.5, VoucherBuilderCashOutFactory import; they use no type of it.
namespace Bralavia.Operations.Application.Interfaces
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
