// Declares the namespace Bralavia.Operations.Application.BusinessLayer.Utils that HandPayCommon imports; it uses no type of it.
namespace Bralavia.Operations.Application.BusinessLayer.Utils
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
