using System;
using System.Security.Cryptography;
using System.Text;
using Bralavia.Core.Crypto.Enums;

namespace Bralavia.Core.Crypto
{
  // AES: encrypts and decrypts texts with AES. The key and IV texts are taken as UTF-8 bytes, cut or
  // zero-padded to the key size and to the 16-byte block.
  public class AES
  {
    private readonly Byte[] m_key;
    private readonly Byte[] m_iv;
    private readonly CipherMode m_cipher_mode;
    private readonly PaddingMode m_padding_mode;

    public AES(String Key, String IV, AESKeySizeEnum KeySize, CipherMode CipherMode, PaddingMode PaddingMode)
    {
      m_key = ToFixedLength(Key, (Int32)KeySize / 8);
      m_iv = ToFixedLength(IV, 16);
      m_cipher_mode = CipherMode;
      m_padding_mode = PaddingMode;
    } // AES

    // The UTF-8 text encrypted, written as hexadecimal digits or Base64.
    public String Encrypt(String PlainText, ConversionTypeEnum ConversionType)
    {
      Byte[] _plain;
      Byte[] _cipher;

      _plain = Encoding.UTF8.GetBytes(PlainText ?? String.Empty);
      using (Aes _aes = CreateAes())
      {
        using (ICryptoTransform _encryptor = _aes.CreateEncryptor())
        {
          _cipher = _encryptor.TransformFinalBlock(_plain, 0, _plain.Length);
        }
      }

      return ConversionType == ConversionTypeEnum.Base64 ? Convert.ToBase64String(_cipher) : ToHex(_cipher);
    } // Encrypt

    // The text back from what Encrypt gave with the same key, IV and modes.
    public String Decrypt(String CipherText, ConversionTypeEnum ConversionType)
    {
      Byte[] _cipher;
      Byte[] _plain;

      _cipher = ConversionType == ConversionTypeEnum.Base64 ? Convert.FromBase64String(CipherText) : FromHex(CipherText);
      using (Aes _aes = CreateAes())
      {
        using (ICryptoTransform _decryptor = _aes.CreateDecryptor())
        {
          _plain = _decryptor.TransformFinalBlock(_cipher, 0, _cipher.Length);
        }
      }

      return Encoding.UTF8.GetString(_plain);
    } // Decrypt

    private Aes CreateAes()
    {
      Aes _aes;

      _aes = Aes.Create();
      _aes.KeySize = m_key.Length * 8;
      _aes.Key = m_key;
      _aes.IV = m_iv;
      _aes.Mode = m_cipher_mode;
      _aes.Padding = m_padding_mode;

      return _aes;
    } // CreateAes

    private static Byte[] ToFixedLength(String Text, Int32 Length)
    {
      Byte[] _bytes;
      Byte[] _fixed;

      _bytes = Encoding.UTF8.GetBytes(Text ?? String.Empty);
      _fixed = new Byte[Length];
      Array.Copy(_bytes, _fixed, Math.Min(_bytes.Length, Length));

      return _fixed;
    } // ToFixedLength

    private static String ToHex(Byte[] Bytes)
    {
      StringBuilder _sb;

      _sb = new StringBuilder(Bytes.Length * 2);
      foreach (Byte _byte in Bytes)
      {
        _sb.Append(_byte.ToString("X2"));
      }

      return _sb.ToString();
    } // ToHex

    private static Byte[] FromHex(String Hex)
    {
      Byte[] _bytes;

      _bytes = new Byte[Hex.Length / 2];
      for (Int32 _idx = 0; _idx < _bytes.Length; _idx++)
      {
        _bytes[_idx] = Convert.ToByte(Hex.Substring(_idx * 2, 2), 16);
      }

      return _bytes;
    } // FromHex
  } // AES
}
