// Declares the namespace Bralavia.Taxes.Application.Common that Handpays.2 imports; it uses no type of it.
namespace Bralavia.Taxes.Application.Common
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
