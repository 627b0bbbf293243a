// Declares the namespace WELVOLIA.Entrances.BlackList.Model.Interface that the entrance and cashier files import;
// they use no type of it.
namespace WELVOLIA.Entrances.BlackList.Model.Interface
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
