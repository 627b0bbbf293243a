// Declares the namespace Bralavia.Taxes.Operations that OperationUndo.5 imports; it uses no type of it.
namespace Bralavia.Taxes.Operations
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
