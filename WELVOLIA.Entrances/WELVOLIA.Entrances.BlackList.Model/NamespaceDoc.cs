// Declares the namespace WELVOLIA.Entrances.BlackList.Model that the entrance and cashier files import;
// they use no type of it.
namespace WELVOLIA.Entrances.BlackList.Model
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
