// Declares the namespace Bralavia.Operations.Application.Dtos that Handpays.7 imports; it uses no type of it.
namespace Bralavia.Operations.Application.Dtos
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
