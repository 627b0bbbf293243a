// Declares the namespace Bralavia.Operations.Application.BusinessLayer.CardExchange.Dtos that CardData.4 imports; it uses no type of it.
namespace Bralavia.Operations.Application.BusinessLayer.CardExchange.Dtos
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
