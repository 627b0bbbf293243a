// Declares the namespace WELVOLIA.Common.Synchronization that the PIN pad terminal files import;
// they use no type of it.
namespace WELVOLIA.Common.Synchronization
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
