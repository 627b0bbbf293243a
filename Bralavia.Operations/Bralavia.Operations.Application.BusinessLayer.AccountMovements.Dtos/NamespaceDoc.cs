// Declares the namespace Bralavia.Operations.Application.BusinessLayer.AccountMovements.Dtos that CardData.4 imports; it uses no type of it.
namespace Bralavia.Operations.Application.BusinessLayer.AccountMovements.Dtos
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
