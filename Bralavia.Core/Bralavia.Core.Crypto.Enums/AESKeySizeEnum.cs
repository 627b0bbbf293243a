// AESKeySizeEnum: the key size of an AES cipher, in bits.
namespace Bralavia.Core.Crypto.Enums
{
  public enum AESKeySizeEnum
  {
    Bits128 = 128,
    Bits192 = 192,
    Bits256 = 256
  } // AESKeySizeEnum
}
