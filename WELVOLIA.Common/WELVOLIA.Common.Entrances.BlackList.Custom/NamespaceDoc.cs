// Declares the namespace WELVOLIA.Common.Entrances.BlackList.Custom that other files of the library import; they use no type of it.
namespace WELVOLIA.Common.Entrances.BlackList.Custom
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
