// Declares the namespace WELVOLIA.Common.ChipsSaleRegister that Cashier.4 imports; it uses no type of it.
namespace WELVOLIA.Common.ChipsSaleRegister
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
