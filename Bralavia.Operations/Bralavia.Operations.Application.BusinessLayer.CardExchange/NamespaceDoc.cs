// Declares the namespace Bralavia.Operations.Application.BusinessLayer.CardExchange that CardData.4 imports; it uses no type of it.
namespace Bralavia.Operations.Application.BusinessLayer.CardExchange
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
