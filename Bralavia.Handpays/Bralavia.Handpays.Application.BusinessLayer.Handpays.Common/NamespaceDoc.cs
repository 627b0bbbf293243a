// Declares the namespace that HandPayCommon imports; the code holds no type of it.
namespace Bralavia.Handpays.Application.BusinessLayer.Handpays.Common
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
