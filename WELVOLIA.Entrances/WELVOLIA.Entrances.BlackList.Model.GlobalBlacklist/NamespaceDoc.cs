// Declares the namespace WELVOLIA.Entrances.BlackList.Model.GlobalBlacklist that other files of the library import; they use no type of it.
namespace WELVOLIA.Entrances.BlackList.Model.GlobalBlacklist
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
