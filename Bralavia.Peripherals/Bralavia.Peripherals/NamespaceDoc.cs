// Declares the namespace Bralavia.Peripherals that the TPV recharge files import; they use no type of it.
namespace Bralavia.Peripherals
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
