// ConversionTypeEnum: how encrypted bytes are written as text.
namespace Bralavia.Core.Crypto.Enums
{
  public enum ConversionTypeEnum
  {
    Hexadecimal = 0,
    Base64 = 1
  } // ConversionTypeEnum
}
