// RC4CryptoServiceProvider: the RC4 stream cipher as a SymmetricAlgorithm, for the card track data
// (CardTrackData encrypts and decrypts the card number with it). RC4 has no IV: the one given is
// not used. Encrypting and decrypting are the same transform.
using System;
using System.Security.Cryptography;

namespace WELVOLIA.Common
{
  public class RC4CryptoServiceProvider : SymmetricAlgorithm
  {
    public RC4CryptoServiceProvider()
    {
      // Key sizes run from 8 to 2048 bits in steps of 8, which is 1 to 256 bytes. The key
      // scheduling reads only 256 key positions, so key bytes past the 256th are never used.
      LegalKeySizesValue = new KeySizes[] { new KeySizes(8, 2048, 8) };
      // The block is a single byte, matching the transform's InputBlockSize and OutputBlockSize of
      // 1, so no data length ever needs padding.
      LegalBlockSizesValue = new KeySizes[] { new KeySizes(8, 8, 0) };
      BlockSizeValue = 8;
      KeySizeValue = 128;
      FeedbackSizeValue = 8;
      ModeValue = CipherMode.ECB;
      PaddingValue = PaddingMode.None;
    } // RC4CryptoServiceProvider

    public override ICryptoTransform CreateEncryptor(Byte[] RgbKey, Byte[] RgbIV)
    {
      // Each call builds a fresh key stream from the key alone. An encryptor and a decryptor made
      // from the same key XOR with the same bytes, so the second undoes the first.
      return new RC4Transform(RgbKey);
    } // CreateEncryptor

    public override ICryptoTransform CreateDecryptor(Byte[] RgbKey, Byte[] RgbIV)
    {
      return new RC4Transform(RgbKey);
    } // CreateDecryptor

    public override void GenerateKey()
    {
      Byte[] _key;

      // With the default KeySizeValue of 128, this gives 16 random bytes.
      _key = new Byte[KeySizeValue / 8];
      using (RandomNumberGenerator _rng = RandomNumberGenerator.Create())
      {
        _rng.GetBytes(_key);
      }
      KeyValue = _key;
    } // GenerateKey

    public override void GenerateIV()
    {
      IVValue = new Byte[0];
    } // GenerateIV

    // The RC4 key stream (key scheduling, then one byte of stream per byte transformed).
    private class RC4Transform : ICryptoTransform
    {
      /// <summary>
      /// The permutation and the indexes m_i and m_j carry over between TransformBlock calls, so
      /// the key stream continues across blocks instead of restarting.
      /// </summary>
      private readonly Byte[] m_state = new Byte[256];
      private Int32 m_i;
      private Int32 m_j;

      public RC4Transform(Byte[] Key)
      {
        Int32 _j;
        Byte _tmp;

        // An empty key would make the Key.Length modulo below divide by zero.
        if (Key == null || Key.Length == 0)
        {
          throw new CryptographicException("RC4: empty key.");
        }
        for (Int32 _idx = 0; _idx < 256; _idx++)
        {
          m_state[_idx] = (Byte)_idx;
        }
        _j = 0;
        for (Int32 _idx = 0; _idx < 256; _idx++)
        {
          // The key wraps around the 256 steps; for example, a 16-byte key is read 16 times over.
          // The & 0xFF keeps j within 0..255.
          _j = (_j + m_state[_idx] + Key[_idx % Key.Length]) & 0xFF;
          _tmp = m_state[_idx];
          m_state[_idx] = m_state[_j];
          m_state[_j] = _tmp;
        }
      } // RC4Transform

      public Int32 InputBlockSize { get { return 1; } }
      public Int32 OutputBlockSize { get { return 1; } }
      public Boolean CanTransformMultipleBlocks { get { return true; } }
      public Boolean CanReuseTransform { get { return false; } }

      public Int32 TransformBlock(Byte[] InputBuffer, Int32 InputOffset, Int32 InputCount, Byte[] OutputBuffer, Int32 OutputOffset)
      {
        Byte _tmp;

        for (Int32 _idx = 0; _idx < InputCount; _idx++)
        {
          // For each byte, advance i, add state[i] to j, swap the two entries, then XOR the input
          // byte with state[(state[i] + state[j]) & 0xFF].
          m_i = (m_i + 1) & 0xFF;
          m_j = (m_j + m_state[m_i]) & 0xFF;
          _tmp = m_state[m_i];
          m_state[m_i] = m_state[m_j];
          m_state[m_j] = _tmp;
          OutputBuffer[OutputOffset + _idx] = (Byte)(InputBuffer[InputOffset + _idx] ^ m_state[(m_state[m_i] + m_state[m_j]) & 0xFF]);
        }

        return InputCount;
      } // TransformBlock

      public Byte[] TransformFinalBlock(Byte[] InputBuffer, Int32 InputOffset, Int32 InputCount)
      {
        Byte[] _output;

        _output = new Byte[InputCount];
        // With InputCount 0, the result is an empty array.
        TransformBlock(InputBuffer, InputOffset, InputCount, _output, 0);

        return _output;
      } // TransformFinalBlock

      public void Dispose()
      {
        // Only the permutation is cleared; m_i and m_j keep their values.
        Array.Clear(m_state, 0, m_state.Length);
      } // Dispose
    } // RC4Transform
  } // RC4CryptoServiceProvider
}
