// Declares the namespace WELVOLIA.Common.Entrances.Constants that first-commit files import; they use no type of it.
namespace WELVOLIA.Common.Entrances.Constants
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
