// Declares the namespace WELVOLIA.Common.Entrances.BaseClasses that other files of the library import; they use no type of it.
namespace WELVOLIA.Common.Entrances.BaseClasses
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
