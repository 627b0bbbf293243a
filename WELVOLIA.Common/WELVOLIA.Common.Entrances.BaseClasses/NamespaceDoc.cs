// Declares the namespace WELVOLIA.Common.Entrances.BaseClasses that first-commit files import; they use no type of it.
namespace WELVOLIA.Common.Entrances.BaseClasses
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
