// Declares the namespace that Handpays imports; the code holds no type of it.
namespace WELVOLIA.Common.PlayerTracking
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
