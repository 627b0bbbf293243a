// Declares the namespace Bralavia.Common.BarredListExtended.Model that the extended barred list files import; they use no type of it.
namespace Bralavia.Common.BarredListExtended.Model
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
