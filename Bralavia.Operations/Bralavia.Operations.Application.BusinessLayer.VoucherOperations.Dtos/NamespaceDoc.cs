// Declares the namespace Bralavia.Operations.Application.BusinessLayer.VoucherOperations.Dtos that CardData.4 imports; it uses no type of it.
namespace Bralavia.Operations.Application.BusinessLayer.VoucherOperations.Dtos
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
