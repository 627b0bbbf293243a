/*
 * Converts between a barcode's parts (site, type, unique id) and the digit string printed on it,
 * in both directions. For types 0–99, Encode packs the parts into 15 digits, PrefixWithChecksum
 * puts a checksum in front, and Crypt turns the result into a 20-digit external code. Decode
 * reverses Crypt and accepts the result only if recomputing the checksum gives the same text. The
 * three Tito validation types skip the cipher and use the zero-padded unique id as the code.
 * TryParse tries card track data first, then the fixed validation lengths, then Decode, and builds
 * instances whose parts the properties read back.
 */
using System;
using System.Security.Cryptography;
using System.IO;
using Microsoft.SqlServer.Server;

namespace WELVOLIA.Common
{
   public class Barcode
   {
      private static Byte[] BARCODE_KEY = new Byte[] { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
      private static Byte[] BARCODE_IV  = new Byte[] { 0x01 };
      /// <summary>
      /// Modulus for the byte sum in PrefixWithChecksum. Eight bytes sum to at most 2040, so the
      /// result always fits the four-digit checksum field.
      /// </summary>
      private static Int32  BARCODE_CHECKSUM_MODULE = 9973;
      
      /// <summary>
      /// These fields are set by the constructors and never changed afterwards. m_type holds a
      /// BarcodeType as an integer, and Type and ToString cast it back.
      /// </summary>
      protected String m_external_code;
      protected Int32 m_site_id;
      protected Int32 m_type;
      protected Int64 m_unique_id;

      protected Barcode(){}

      public CardTrackData CardTrackData { get; set; }

      /// <summary>
      /// Builds a barcode from card track data. Only the site and the external code are taken from
      /// it, so m_type and m_unique_id stay 0.
      /// </summary>
      public Barcode(CardTrackData CardTrackData)
      {
        this.CardTrackData = CardTrackData;
        m_site_id = CardTrackData.SiteId;
        m_external_code = CardTrackData.ExternalTrackData;
      }

        public override String ToString()
      {
         BarcodeType _type = (BarcodeType)m_type;

         return String.Format("Type:{0}, Site:{1}, UniqueId:{2}", _type, m_site_id, m_unique_id);
      }

      public String ExternalCode
      {
         get
         {
            return m_external_code;
         }
      }

      public Int32 SiteId
      {
         get
         {
            return m_site_id;
         }
      }

      public BarcodeType Type
      {
         get
         {
            return (BarcodeType)m_type;
         }
      }

      public Int64 UniqueId
      {
         get
         {
            return m_unique_id;
         }
      }

      /// <summary>
      /// Site as 4 digits followed by the unique id as 9 digits: site 12 with id 345 gives
      /// "0012000000345". It has no type or checksum, unlike the text Encode builds.
      /// </summary>
      public String InternalCode
      {
         get
         {
            return String.Format("{0:D4}{1:D9}", m_site_id, m_unique_id);
         }
      }
      
        /// <summary>
        /// Copies the four parts but not CardTrackData, which stays null on the copy.
        /// </summary>
        public Barcode(Barcode Barcode)
      {
         m_external_code = Barcode.m_external_code;
         m_site_id = Barcode.m_site_id;
         m_type = Barcode.m_type;
         m_unique_id = Barcode.m_unique_id;
      }

      /// <summary>
      /// Only types 0–99 read the site id from the general parameters. Any other type is created
      /// with site 0.
      /// </summary>
      public static Barcode Create(BarcodeType Type, Int64 UniqueId)
      {
         Int32 _type = (Int32)Type;

         Int32 _site_id = 0;

         if (_type >= 0 && _type < 100)
         {
            _site_id = GeneralParam.GetInt32("Site", "Identifier");
         }

         return Create(Type, UniqueId, _site_id);
      }

      public static Barcode Create(BarcodeType Type, Int64 UniqueId, Int32 SiteId)
      {
         String _external_code;

         Int32 _type = (Int32)Type;

         // Types 0–99 go through Encode, which returns false when site, type or id is out of
         // range; that failure becomes an exception here.
         if (_type >= 0 && _type < 100)
         {
            if (!Encode(SiteId, _type, UniqueId, out _external_code))
            {
               throw new Exception(String.Format("Unabled to create the Barcode. SiteId:{0}, Type:{1}, UniqueId:{2}", SiteId, Type, UniqueId));
            }
            return new Barcode(SiteId, _type, UniqueId, _external_code);
         }
         else
         {
            if (Type == BarcodeType.TitoStandardValidation
                || Type == BarcodeType.TitoSecureEnhancedValidation
                || Type == BarcodeType.TitoSystemValidation)
            {
               String _format_value;

               // The validation types keep the plain id as their code: TitoStandardValidation id
               // 1234 gives "00001234", and the other two give 18 digits. The site is always 0.
               _format_value = "{0:D18}";
               if (Type == BarcodeType.TitoStandardValidation)
               {
                  _format_value = "{0:D8}";
               }

               return new Barcode(0, (int)Type, UniqueId, String.Format(_format_value, UniqueId));
            }
         }
         
         // Reached for negative types and for types of 100 or more other than the three validation
         // types.
         throw new Exception(String.Format("Unabled to create the Barcode. Type:{0}, UniqueId:{1}", Type, UniqueId));
      }

      /// <summary>
      /// Tries the interpretations in a fixed order: accepted track data, card-to-go data, the
      /// 8/16/18-digit validation numbers, then a decoded encrypted code. A string accepted as
      /// track data never reaches the numeric checks.
      /// </summary>
      public static bool TryParse(String ExternalCode, out Barcode Code)
      {
         UInt64 _uint64_value;

         Code = null;

         if (CardTrackData.AdmitAnyData() && CardTrackData.IsTrackData(ExternalCode))
         {
            Code = new Barcode(new ExternalTrackData(ExternalCode));
            return true;
         }

            if (Misc.IsCardC2Go(ExternalCode))
            {
                ExternalCode = Misc.TrackDataCard2Go(ExternalCode);

               Code = new Barcode(new ExternalTrackData(ExternalCode));
                return true;
            }

            // From here on the code must consist of digits only and fit in a UInt64.
            if (!IsValid(ExternalCode, out _uint64_value))
            {
                return false;
            }

            BarcodeType _type = BarcodeType.Unknown;

            // Length selects the validation type. For 18 digits, a value of 10^16 or more (the
            // first two digits not both zero) is a system validation. So "010000000000000000" is
            // system and "000000000000000001" is secure enhanced.
            switch (ExternalCode.Length)
            {
                case 8:
                    _type = BarcodeType.TitoStandardValidation;
                    break;
                case 16:
                    _type = BarcodeType.TitoSecureEnhancedValidation;
                    break;
                case 18:
                    _type = BarcodeType.TitoSecureEnhancedValidation;

                    if ((_uint64_value / 10000000000000000UL) > 0)
                    {
                        _type = BarcodeType.TitoSystemValidation;
                    }
                    break;
                default:
                    _type = BarcodeType.Unknown;
                    break;
            }

            if (_type != BarcodeType.Unknown)
            {
                Code = Create(_type, (long)_uint64_value, 0);
                return true;
            }
            Int32 _site_id;
            Int32 _type_id;
            Int64 _unique_id;
            // Any other length is treated as an encrypted code. Decode fails when the cipher input
            // is not a UInt64 or the checksum does not match.
            if (Decode(ExternalCode, out _site_id, out _type_id, out _unique_id))
            {
                Code = Create((BarcodeType)_type_id, _unique_id, _site_id);
                return true;
            }

         return false;
      } // TryParse

      /// <summary>
      /// Same as the other TryParse except that CodeType Gift skips the track-data shortcut and
      /// there is no card-to-go conversion. CodeType is used only for that check.
      /// </summary>
      public static bool TryParse(String ExternalCode, BarcodeType CodeType, out Barcode Code)
      {
         UInt64 _uint64_value;

         Code = null;

         if (CodeType != BarcodeType.Gift && CardTrackData.AdmitAnyData() && CardTrackData.IsTrackData(ExternalCode))
         {
            Code = new Barcode(new ExternalTrackData(ExternalCode));
            return true;
         }

         if (!IsValid(ExternalCode, out _uint64_value)) { return false; }

         BarcodeType _type = BarcodeType.Unknown;

         switch (ExternalCode.Length)
         {
            case 8:
               _type = BarcodeType.TitoStandardValidation;
               break;
            case 16:
               _type = BarcodeType.TitoSecureEnhancedValidation;
               break;
            case 18:
               _type = BarcodeType.TitoSecureEnhancedValidation;

               if ((_uint64_value / 10000000000000000UL) > 0)
               {
                  _type = BarcodeType.TitoSystemValidation;
               }
               break;
            default:
               _type = BarcodeType.Unknown;
               break;
         }

         if (_type != BarcodeType.Unknown)
         {
            Code = Create(_type, (Int64)_uint64_value, 0);
            return true;
         }

         Int32 _site_id;
         Int32 _type_id;
         Int64 _unique_id;

         if (Decode(ExternalCode, out _site_id, out _type_id, out _unique_id))
         {
            Code = Create((BarcodeType)_type_id, _unique_id, _site_id);
            return true;
         }

         return false;
      } // TryParse

      /// <summary>
      /// SQL CLR procedure: returns the parsed unique id cast to Int32, or -1 when the code cannot
      /// be parsed.
      /// </summary>
      [SqlProcedure]
      public static Int32 GetOperationFromBarcode(String ExternalCode)
      {
         Barcode _barcode;
         
         if (TryParse(ExternalCode, out _barcode))
         {
            return (Int32)_barcode.m_unique_id;
         }

         return -1;
      } // GetOperationFromBarcode

      public static Boolean IsValid(String PartialExternalCode)
      {
         UInt64 _NumberValue;

         return IsValid(PartialExternalCode, out _NumberValue);
      }

      /// <summary>
      /// UInt64.TryParse alone accepts surrounding spaces and a leading '+'. The digit loop rejects
      /// those, so only plain digits pass. An empty string fails the parse.
      /// </summary>
      public static Boolean IsValid(String PartialExternalCode, out UInt64 NumberValue)
      {
         NumberValue = 0;

         if (!UInt64.TryParse(PartialExternalCode, out NumberValue))
         {
            return false;
         }

         foreach (var _c in PartialExternalCode)
         {
            if (!Char.IsDigit(_c))
            {
               return false;
            }
         }

         return true;
      }

      /// <summary>
      /// Used by Create. The external code is passed in already built, and nothing here checks it
      /// against the other parts.
      /// </summary>
      private Barcode(Int32 SiteId, Int32 Type, Int64 UniqueId, String ExternalCode)
      {
         m_external_code = ExternalCode;
         m_site_id = SiteId;
         m_type = Type;
         m_unique_id = UniqueId;
      }

      private static Boolean Encode(Int32 SiteId, Int32 Type, Int64 UniqueId, out String ExternalId)
      {
         ExternalId = String.Empty;

         // The ranges match the field widths of the packed text: 4 digits of site, 2 of type and 9
         // of unique id.
         if (SiteId < 0 || SiteId >= 10000)
         {
            return false;
         }

         if (Type < 0 || Type >= 100)
         {
            return false;
         }

         if (UniqueId < 0 || UniqueId >= 1000000000)
         {
            return false;
         }

         String _internal;
         // Site 12, id 345, type 3 gives "0012" + "000000345" + "03" = "001200000034503", 15
         // digits.
         _internal = String.Format("{0:D4}{1:D9}{2:D2}", SiteId, UniqueId, Type);
         _internal = PrefixWithChecksum(_internal);

         if (!Crypt(false, _internal, out ExternalId))
         {
            return false;
         }

         return true;
      } // Encode

      /// <summary>
      /// Decrypted text layout by index: 0 is a pad '0', 1–4 the checksum, 5–8 the site, 9–17 the
      /// unique id and 18–19 the type. The out values stay -1 when it fails.
      /// </summary>
      private static Boolean Decode(String ExternalId, out Int32 SiteId, out Int32 Type, out Int64 UniqueId)
      {
         SiteId = -1;
         Type = -1;
         UniqueId = -1;
         String _internal;

         if (!Crypt(true, ExternalId, out _internal))
         {
            return false;
         }

         String _checksum;
         // PrefixWithChecksum keeps only the last 15 digits, so it rebuilds the checksum and the
         // pad from the payload. Any difference in those five leading characters rejects the code.
         _checksum = PrefixWithChecksum(_internal);
         if (_internal != _checksum)
         {
            return false;
         }

         SiteId = Int32.Parse(_internal.Substring(5, 4));
         UniqueId = Int64.Parse(_internal.Substring(9, 9));
         Type = Int32.Parse(_internal.Substring(18, 2));
         return true;
      }

      private static String PrefixWithChecksum(String InternalExternal)
      {
         String _checksum;
         UInt64 _unsigned;

         String _internal;
         // Trimming, padding to 15 and keeping the last 15 makes the input exactly the 15-digit
         // payload. Longer input, such as text already prefixed, loses its leading characters.
         _internal = InternalExternal.Trim();
         _internal = _internal.PadLeft(15, '0');
         _internal = _internal.Substring(_internal.Length - 15);

         if (!UInt64.TryParse(_internal, out _unsigned))
         {
            return String.Empty;
         }

         Byte[] _bytes;
         // The bytes are summed, so their order (machine endianness) does not change the checksum.
         _bytes = BitConverter.GetBytes(_unsigned);

         Int32 _xor;
         _xor = 0;
         foreach (Byte _byte in _bytes)
         {
            _xor += _byte;
         }
         _xor %= BARCODE_CHECKSUM_MODULE;

         // A 4-digit checksum plus 15 digits gives 19 characters, padded to 20 with a leading '0'.
         _internal = String.Format("{0:D4}{1}", _xor, _internal);
         _internal = _internal.PadLeft(20, '0');

         return _internal;
      }

      /// <summary>
      /// Shared by Encode and Decode; Decrypt selects the direction. The input is read as a UInt64,
      /// its eight bytes go through the crypto stream, the first eight output bytes are read back
      /// as a UInt64 and written as 20 digits. A non-numeric input or any exception returns false.
      /// </summary>
      private static Boolean Crypt(Boolean Decrypt, String Input, out String Output)
      {
         Output = String.Empty;

         try
         {
            UInt64 _value;
            if (!UInt64.TryParse(Input, out _value))
            {
               return false;
            }

            RC4CryptoServiceProviderExternal _prov;
            _prov = new RC4CryptoServiceProviderExternal();
            _prov.KeySize = 64;

            ICryptoTransform _transf;
            if (Decrypt)
            {
               _transf = _prov.CreateDecryptor(BARCODE_KEY, BARCODE_IV);
            }
            else
            {
               _transf = _prov.CreateEncryptor(BARCODE_KEY, BARCODE_IV);
            }

            MemoryStream _mem_stream;
            _mem_stream = new MemoryStream();
            CryptoStream _cr_stream;
            _cr_stream = new CryptoStream(_mem_stream, _transf, CryptoStreamMode.Write);

            Byte[] _value_bytes = BitConverter.GetBytes(_value);
            _cr_stream.Write(_value_bytes, 0, _value_bytes.Length);
            _cr_stream.FlushFinalBlock();

            _value_bytes = _mem_stream.ToArray();

            _value = BitConverter.ToUInt64(_value_bytes, 0);
            // D20 always gives 20 characters, since a UInt64 has at most 20 digits. Decode's
            // substring indexes rely on that.
            Output = String.Format("{0:D20}", _value);

            return true;
         }
         catch
         {
            return false;
         }
      } // Crypt
   } // Barcode
} // WELVOLIA.Common
