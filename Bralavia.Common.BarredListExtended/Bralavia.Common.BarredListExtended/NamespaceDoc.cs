// Declares the namespace Bralavia.Common.BarredListExtended that the extended barred list files import; they use no type of it.
namespace Bralavia.Common.BarredListExtended
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
