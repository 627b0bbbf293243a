// Declares the namespace Bralavia.Operations.Application.BusinessLayer.VoucherOperations that CardData.4 imports; it uses no type of it.
namespace Bralavia.Operations.Application.BusinessLayer.VoucherOperations
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
