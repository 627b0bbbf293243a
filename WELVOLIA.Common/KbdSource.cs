/*
 * Where keyboard input came from; the card and barcode readers sit at 10 and 20, apart from typed
 * or pasted input.
 */
namespace WELVOLIA.Common
{
  public enum KbdSource
  {
    Unknown = 0,
    KbdType = 1,
    KbdPaste = 2,
    MagneticCardReader = 10,
    BarcodeReader = 20,
  }
}
