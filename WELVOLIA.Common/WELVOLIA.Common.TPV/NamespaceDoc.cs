// Declares the namespace WELVOLIA.Common.TPV that the PIN pad and TPV recharge files import; the code
// keeps no type in it (their types stand in WELVOLIA.Common and WELVOLIA.Common.PinPad).
namespace WELVOLIA.Common.TPV
{
  internal static class NamespaceDoc
  {
  } // NamespaceDoc
}
