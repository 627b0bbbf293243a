// Declares the namespace Bralavia.Integration.Exped.Application that CardData imports; it uses no type of it.
namespace Bralavia.Integration.Exped.Application
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
