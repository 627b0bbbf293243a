using System;
using System.Security.Cryptography;
using Bralavia.Core.Crypto;
using Bralavia.Core.Crypto.Enums;
using Xunit;

namespace WELVOLIA.Tests
{
  // The shared types of the core that carry a rule: the AES helper that e-mail validation encrypts its
  // links with (key and IV texts cut or zero-padded to the key size, hexadecimal or Base64 output).
  public class CoreEnumsTests
  {
    [Fact]
    public void AesEncryptsToHexAndBackWithAKeyShorterThanTheKeySize()
    {
      AES _aes = new AES("YOUR_AES_KEY_PLACEHOLDER", "YOUR_AES_IV_PLACEHOLDER", AESKeySizeEnum.Bits256, CipherMode.ECB, PaddingMode.PKCS7);

      String _encrypted = _aes.Encrypt("account=12&code=abc", ConversionTypeEnum.Hexadecimal);

      // 19 bytes pad to two 16-byte blocks: 64 upper-case hexadecimal digits.
      Assert.Equal(64, _encrypted.Length);
      Assert.Matches("^[0-9A-F]+$", _encrypted);
      Assert.Equal("account=12&code=abc", _aes.Decrypt(_encrypted, ConversionTypeEnum.Hexadecimal));
    }

    [Fact]
    public void AesBase64OutputDependsOnTheKey()
    {
      AES _aes_1 = new AES("key-one", "iv", AESKeySizeEnum.Bits128, CipherMode.CBC, PaddingMode.PKCS7);
      AES _aes_2 = new AES("key-two", "iv", AESKeySizeEnum.Bits128, CipherMode.CBC, PaddingMode.PKCS7);

      String _encrypted = _aes_1.Encrypt("text", ConversionTypeEnum.Base64);

      Assert.NotEqual(_encrypted, _aes_2.Encrypt("text", ConversionTypeEnum.Base64));
      Assert.Equal("text", _aes_1.Decrypt(_encrypted, ConversionTypeEnum.Base64));
      Assert.Throws<CryptographicException>(() => _aes_2.Decrypt(_encrypted, ConversionTypeEnum.Base64));
    }
  }
}
