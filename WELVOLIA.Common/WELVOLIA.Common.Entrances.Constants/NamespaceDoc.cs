// Declares the namespace WELVOLIA.Common.Entrances.Constants that other files of the library import; they use no type of it.
namespace WELVOLIA.Common.Entrances.Constants
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
