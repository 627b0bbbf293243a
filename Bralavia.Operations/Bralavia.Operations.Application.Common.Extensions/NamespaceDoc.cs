// Declares the namespace Bralavia.Operations.Application.Common.Extensions that Handpays.7 imports; it uses no type of it.
namespace Bralavia.Operations.Application.Common.Extensions
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
