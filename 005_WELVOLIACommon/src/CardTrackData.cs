using System;
using System.IO;
using System.Security.Cryptography;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds both forms of a card number. The internal form is a 4-digit site id plus a sequence,
  /// e.g. "0001000000042" for site 1, sequence 42. The external form is the 20-digit encrypted
  /// number.
  /// </summary>
  public class CardTrackData
  {
    /// <summary>
    /// 65535 means no site id has been parsed yet; the SiteId getter then falls back to the
    /// Site.Identifier parameter.
    /// </summary>
    private int _site_id = 65535;

    #region "Constructors"

    public CardTrackData()
    {
    }

    /// <summary>
    /// CardTrackData constructor from an external track data
    /// </summary>
    /// <param name="TrackData"></param>
    public CardTrackData(String TrackData)
    {
      // Padding runs before validation, so the regex and length checks see the padded value.
      TrackData = AnyCardPadding(TrackData);
      IsCorrectTrackData = CheckExternalTrackData(TrackData);

      if (IsCorrectTrackData == false)
      {
        return;
      }
      // C2GO: Track data internal = external
      if (IsCardC2GO)
      {
        ExternalTrackData = Misc.TrackDataCard2Go(TrackData);
        InternalTrackData = Misc.TrackDataCard2Go(TrackData);
      }
      else
      {
        // These forms skip decryption; the same string is kept as both external and internal data.
        if (AdmitAnyData() || TrackData.Contains("-RECYCLED-VIRTUAL-") || TrackData.Contains("-RECYCLED-"))
        {
          ExternalTrackData = TrackData;
          InternalTrackData = TrackData;
        }
        else
        {
          String DecriptedData;
          String DecripCardType;

          // Decrip TrackData
          DecriptExternalTrackData(TrackData, out DecriptedData, out DecripCardType);

          // Extract InternalTrackData to fill the new Data
          ExtractDecriptedData(DecriptedData, DecripCardType);

          // Set ExternalTrackData
          ExternalTrackData = TrackData;
        }
      }
    }

    /// <summary>
    /// CardTrackData constructor
    /// </summary>
    /// <param name="InternalTrackData"></param>
    /// <param name="CardType"></param>
    public CardTrackData(String InternalTrackData, CardsType CardType)
    {
      this.CardType = CardType;
      this.InternalTrackData = InternalTrackData;

      IsCorrectTrackData = TrackDataToExternal();
      // Set after the conversion; TrackDataToExternal checks for C2GO on its own.
      IsCardC2GO = Misc.IsCardC2Go(InternalTrackData);
    } // CardTrackData


    private bool _site_id_setup = false;
    /// <summary>
    /// Get/Set the site_id member
    /// </summary>
    public Int32 SiteId
    {
      get {
        // Once the setter has run, the stored value is returned, even 65535.
        if (_site_id_setup)
        {
          return _site_id;
        }
        // Any data and C2GO cards use the site identifier
        if (AdmitAnyData() || IsCardC2GO)
        {
          Int32 iSiteId = GeneralParam.GetInt32("Site", "Identifier");
          return iSiteId;
        }
        else
        {
          if (_site_id == 65535)
          {
            Log.Warning("Unknow Site Id");
            return GeneralParam.GetInt32("Site", "Identifier");
          }
          else
          {
            return _site_id;
          }
        }
      }
      // Every assignment re-runs the membership check and overwrites IsCorrectTrackData.
      set {
        _site_id_setup = true;
        _site_id = value;
        IsCorrectTrackData = CheckMembers();
      }
    } // SiteId

    /// <summary>
    /// Get/Set the Sequence member
    /// </summary>
    public Int64 Sequence { get; set; }
    /// <summary>
    /// Get/Set the CardType member
    /// </summary>
    public CardsType CardType { get; set; }
    /// <summary>
    /// Get/Set the ExternalTrackData member
    /// </summary>
    public String ExternalTrackData { get; set; }
    /// <summary>
    /// Get/Set the InternalTrackData member
    /// </summary>
    public String InternalTrackData { get; set; }
    /// <summary>
    /// Get/Set the IsCorrectTrackData member
    /// </summary>
    public Boolean IsCorrectTrackData { get; set; }
    /// <summary>
    /// Get if the card is C2GO
    /// </summary>
    public Boolean IsCardC2GO { get; set; }

    /// <summary>
    /// Returns the track data to show for the given account type
    /// </summary>
    /// <param name="AccType"></param>
    /// <returns></returns>
    public String VisibleTrackData(AccountType AccType)
    {
      // Null or empty internal data always shows the masked placeholder, whatever the account
      // type.
      if (String.IsNullOrEmpty(this.InternalTrackData))
      {
        return INVALID_TRACKDATA;
      }

      if (AdmitAnyData() || IsCardC2GO)
      {
        return this.ExternalTrackData;
      }

      switch (AccType)
      {
        case AccountType.ACCOUNT_WIN:
          if (IsCorrectTrackData)
          {
            return this.ExternalTrackData;
          }
          return INVALID_TRACKDATA;

        // Virtual accounts show no track data.
        case AccountType.ACCOUNT_VIRTUAL_CASHIER:
        case AccountType.ACCOUNT_VIRTUAL_TERMINAL:
          return "";

        default:
          return this.InternalTrackData;
      }
    } // VisibleTrackData
  
    #endregion

    #region "Private_Methods"
    /// <summary>
    /// Check members: SiteId and Sequence
    /// </summary>
    private Boolean CheckMembers()
    {
      String MembersCardId;
      Int32 iSiteId;
      Int32 iFrom;
      Int32 iEnd;

      // Comma-separated site ids or inclusive ranges, e.g. "1,5-9" accepts 1 and 5 to 9. Entries
      // that don't parse are skipped. An empty value accepts only the local site.
      MembersCardId = GeneralParam.GetString("MultiSite", "MembersCardId");

      if (String.IsNullOrEmpty(MembersCardId))
      {
        iSiteId = GeneralParam.GetInt32("Site", "Identifier");
        return (iSiteId == this.SiteId);

      } // if(isNullOrEmpty)

      // ","[0] is the char ','.
      foreach (string _str_range_id in MembersCardId.Split(","[0]))
      {
        if (_str_range_id.Contains("-"))
        {
          if (!Int32.TryParse(_str_range_id.Split('-')[0], out iFrom))
          {
            continue;
          }

          if (!Int32.TryParse(_str_range_id.Split('-')[1], out iEnd))
          {
            continue;
          }

          if (this.SiteId >= iFrom
              && this.SiteId <= iEnd)
          {
            return true;
          }

        }
        else
        {
          if (!Int32.TryParse(_str_range_id, out iSiteId))
          {
            continue;
          }

          if (iSiteId == this.SiteId)
          {
            return true;
          } // if

        } // else (Contains '-')

      } // foreach

      return false;
      
    } // CheckMembers

    /// <summary>
    /// Check if it's a correct card. Loads all members, if it's correct
    /// </summary>
    /// <param name="TrackData"></param>
    /// <returns></returns>
    private Boolean CheckExternalTrackData(String TrackData)
    {
      String MaxTrackDataUlong;

      // C2GO: for card2go and card2go virtual
      if (Misc.IsCardC2Go(TrackData))
      {
        // Track data internal = external
        this.InternalTrackData = Misc.TrackDataCard2Go(TrackData);
        IsCardC2GO = true;
        return true;
      }
      IsCardC2GO = false;

      if (TrackData.Contains("-RECYCLED-VIRTUAL-") || TrackData.Contains("-RECYCLED-"))
      {
        this.InternalTrackData = TrackData;
        return true;
      }

      // Checking Anonymous Cards too!
      if (AdmitAnyData())
      {
        //Use General Param stored RegExp to validate TrackNumber
        String regExp = TrackDataRegEx();
        // An empty regex accepts any track data.
        if (regExp == "")
        {
          return true;
        }

        System.Text.RegularExpressions.Regex rgx = new System.Text.RegularExpressions.Regex(regExp);
        if (rgx.IsMatch(TrackData))
        {
          return true;
        }
        else
        {
          Log.Message("RegExp not match");
          return false;
        }       
      }

      // Check too much small TrackData
      if (TrackData.Length < CardTrackData.MAX_TRACK_DATA_CHARS)
      {
        return false;
      }

      // Check the length
      MaxTrackDataUlong = UInt64.MaxValue.ToString();
      if (String.Compare(TrackData, MaxTrackDataUlong) > 0)
      {
        return false;
      }

      String dummy;
      // Decrypting here only validates; the results are discarded, and the constructor decrypts
      // again to fill the members.
      if (DecriptExternalTrackData(TrackData, out dummy, out dummy) == false)
      {
        return false;
      }

      return true;
    } // CheckExternalTrackData

    private const Int32 CHECKSUM_MODULE = 9973;

    /// <summary>
    /// Check the CRC and check if we can Decrypt the ExternalTrackData
    /// </summary>
    /// <param name="TrackData">Card Number</param>
    /// <param name="DecriptData">InternalTrackData</param>
    /// <param name="DecripCardType">Type of card</param>
    /// <returns></returns>
    private Boolean DecriptExternalTrackData(String TrackData, out String DecriptData, out String DecripCardType)
    {
      RC4CryptoServiceProvider RC4CryptoS;
      ICryptoTransform RC4Decryptor;
      Byte[] inStream;
      CryptoStream DecriptStream;
      String DecriptedData;
      String DecriptExtTrackData;
      String CRC;
      String sCheckSum;
      String sCardType;
      String Dont;
      UInt64 uValue;

      inStream = new Byte[8];

      DecriptData = "";
      DecripCardType = "";

      try 
      {
        RC4CryptoS = new RC4CryptoServiceProvider();
        RC4CryptoS.KeySize = RC4_KEY_SIZE;
        RC4Decryptor = RC4CryptoS.CreateDecryptor(TRACKDATA_CRYPTO_KEY, TRACKDATA_CRYPTO_IV);
        // The track data must parse as UInt64. Non-digits or out-of-range values throw, and the
        // catch below turns that into false.
        DecriptStream = new CryptoStream(new MemoryStream(BitConverter.GetBytes(UInt64.Parse(TrackData))),
                                         RC4Decryptor,
                                         CryptoStreamMode.Read);
        DecriptStream.Read(inStream, 0, 8);
        uValue = BitConverter.ToUInt64(inStream, 0);
        // The 20 digits split as 1 digit that must be '0', then 4 checksum digits, 13 internal
        // digits and 2 card-type digits. Example: "0" + "cccc" + "0001000000042" + "00".
        DecriptExtTrackData = uValue.ToString().PadLeft(20, '0');

        Dont = DecriptExtTrackData.Substring(0, 1);
        CRC = DecriptExtTrackData.Substring(1, 4);
        DecriptedData = DecriptExtTrackData.Substring(5, 13);
        sCardType = DecriptExtTrackData.Substring(18, 2);

        if (Dont != "0") 
        {
          return false;
        }

        // Checksum is the sum of the 8 bytes of UInt64(data + type). At most 8 * 255 = 2040, so it
        // always fits four digits.
        UInt32 iChecksum = 0;
        Byte[] bytes = BitConverter.GetBytes(UInt64.Parse((DecriptedData + sCardType)));
        for (int i = 0; i < bytes.Length; i++)
        {
          // Checksum
          iChecksum += bytes[i];
        }

        iChecksum %= CHECKSUM_MODULE;
        sCheckSum = String.Format("{0:D4}", iChecksum);

        if (CRC != sCheckSum)
        {
          return false;
        }

        // The card type must be a defined CardsType, 0 or 1.
        if (!Enum.IsDefined(typeof(CardTrackData.CardsType), Int32.Parse(sCardType)))
        {
          return false;
        }

        DecriptData = DecriptedData;
        DecripCardType = sCardType;

        return true;
      }
      catch
      {
        return false;
      }
    } // DecriptExternalTrackData

    /// <summary>
    /// Extract data from DecriptedData and store it in the members
    /// </summary>
    /// <param name="DecriptedData"></param>
    /// <param name="DecripCardType"></param>
    private void ExtractDecriptedData(String DecriptedData, String DecripCardType)
    {
      try
      {
        this.InternalTrackData = DecriptedData;
        CardType = CardsType.PLAYER;

        // Type 1 means MOBILE_BANK; every other type stays PLAYER.
        if (Int32.Parse(DecripCardType) == 1)
        {
          CardType = CardsType.MOBILE_BANK;
        }

        SplitInternalTrackData();
      }
      catch
      {
        throw new Exception("Error decripting card track data");
      }
    } // ExtractDecriptedData

    /// <summary>
    /// Split Internal TrackData in SiteId and Sequence
    /// </summary>
    private void SplitInternalTrackData()
    {
      // SiteId must be set first, because CheckMembers reads it. The sequence is everything after
      // the first 4 characters.
      SiteId = Convert.ToInt32(InternalTrackData.Substring(0, 4));
      IsCorrectTrackData = CheckMembers();
      Sequence = Convert.ToInt64(InternalTrackData.Substring(4));
    } // SplitInternalTrackData

    /// <summary>
    /// Generates the ExternalTrackData with the InternalTrackData
    /// </summary>
    /// <returns></returns>
    private Boolean TrackDataToExternal()
    {
      ICryptoTransform RC4Encryptor;
      MemoryStream FSNoCrypted;
      CryptoStream EncriptStream;
      Byte[] ArBytesSin;
      Byte[] ArBytesConCheckSum;
      UInt32 SumCards;
      Byte[] encrypted;
      
      // C2Go
      if (AdmitAnyData() || Misc.IsCardC2Go(this.InternalTrackData))
      {
        this.ExternalTrackData = this.InternalTrackData;
        return true;
      }

      this.ExternalTrackData = "";
      try
      {
        // Recycled (virtual)
        if (this.InternalTrackData.Contains("-RECYCLED-VIRTUAL-"))
        {
          this.ExternalTrackData = this.InternalTrackData;
          return false;
        }

        // Check the Length of the data
        if (this.InternalTrackData.Length != CardTrackData.MAX_TRACK_DATA_CHARS)
        {
          return false;
        }

        if (!Enum.IsDefined(typeof(CardTrackData.CardsType), CardType))
        {
          return false;
        }

        // Encrypt the data
        RC4CryptoServiceProvider RC4CryptoS = new RC4CryptoServiceProvider();
        RC4CryptoS.KeySize = RC4_KEY_SIZE;
        RC4Encryptor = RC4CryptoS.CreateEncryptor(TRACKDATA_CRYPTO_KEY, TRACKDATA_CRYPTO_IV);

        FSNoCrypted = new MemoryStream();
        EncriptStream = new CryptoStream(FSNoCrypted, RC4Encryptor, CryptoStreamMode.Write);

        // Same byte-sum checksum as the decrypt side, so encrypted numbers pass its check.
        ArBytesSin = BitConverter.GetBytes(UInt64.Parse((this.InternalTrackData + String.Format("{0:D2}", (Int32)CardType))));

        // Compute the SUM, it is used as a checksum
        SumCards = 0;
        for (int i = 0; i < ArBytesSin.Length; i++)
        {
          SumCards += ArBytesSin[i];
        }
        SumCards %= CHECKSUM_MODULE;

        // Add the data and Checksum before encrypt them
        ArBytesConCheckSum = BitConverter.GetBytes(UInt64.Parse(String.Format("{0:D4}", SumCards) + this.InternalTrackData + String.Format("{0:D2}", (Int32)CardType)));
        EncriptStream.Write(ArBytesConCheckSum, 0, ArBytesConCheckSum.Length);
        EncriptStream.FlushFinalBlock();

        // Get the encrypted array from the MemoryStream
        encrypted = FSNoCrypted.ToArray();

        // Convert the encrypted array in a UInt64 (8 bytes long)
        // UInt16: Max 65.535, it's not enough
        // UInt32: Max 4.294.967.295, it's not enough
        // UInt64: Max 18.446.744.073.709.551.615
        // Must finish with 20 characters
        ExternalTrackData = BitConverter.ToUInt64(encrypted, 0).ToString();
        ExternalTrackData = ExternalTrackData.PadLeft(20, '0');

        // Site id and sequence are parsed only after a successful encoding, and the membership
        // check then sets IsCorrectTrackData.
        SplitInternalTrackData();

        return true;
      }
      catch
      {
        return false;
      }
    } // TrackDataToExternal

    #region Any card
    /// <summary>
    /// Return true in the case that data is accepted on configuration
    /// </summary>
    /// <returns></returns>
    public static Boolean AdmitAnyData()
    { 
      return GeneralParam.GetBoolean ("Site", "AnyCard.Enabled", false);
    }

    /// <summary>
    /// Pads the track data with zeros when any data is accepted on configuration
    /// </summary>
    /// <returns></returns>
    public static String AnyCardPadding(String exTrackdata)
    {
      // Padding applies only when AnyCard is enabled and the input isn't empty. A padding length
      // at or below the input length leaves it unchanged.
      if (CardTrackData.AdmitAnyData())
      {
        int PaddingLenght = GeneralParam.GetInt32("Site", "AnyCard.Padding", 0);

        if (!String.IsNullOrEmpty(exTrackdata))
        {
          return exTrackdata.PadLeft(PaddingLenght, '0');
        }
      }

      return exTrackdata;
    }

    /// <summary>
    /// Get RegEx to validate TrackNumber
    /// </summary>
    /// <returns></returns>
    public static String TrackDataRegEx()
    {
      return GeneralParam.GetString("Site", "AnyCard.RegEx", "");
    }
    #endregion //Any card

    #endregion

    #region "Public_Methods"

    /// <summary>
    /// Check if it's a correct TrackData
    /// </summary>
    /// <param name="TrackData"></param>
    /// <returns></returns>
    public static Boolean IsTrackData(String TrackData)
    {
      ExternalTrackData _tmp_card = new ExternalTrackData(TrackData);

      return _tmp_card.IsCorrectTrackData;
    }

    /// <summary>
    /// Checks if a string represents a valid partial representation of a
    /// track number. Partial means that it is possible that in the future
    /// the given string change in length, but if it has a bad character
    /// it this method will return false;
    /// </summary>
    /// <param name="TrackNumber">The string to test</param>
    /// <returns>True if the given string contains valid track number characters</returns>
    public static Boolean IsPartialTrackDataValid(String TrackNumber)
    {
      if (AdmitAnyData() | WELVOLIA.Common.Misc.IsCardC2Go(TrackNumber))
      {
        return true;
      }

      // Only ASCII '0' to '9' (48 to 57) pass. Non-ASCII characters encode as '?' and fail. An
      // empty string returns true.
      byte[] lookup_table = System.Text.Encoding.ASCII.GetBytes(TrackNumber);

      foreach (byte b in lookup_table)
      {
        if (b < 48)
        {
          return false;
        }
        else if (b > 57)
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Used by views to check minimum size of input track_number control.
    /// </summary>
    /// <returns></returns>
    public static int MinimumSize()
    {
      // Without AnyCard, minimum and maximum are both 20, the external track length.
      return AdmitAnyData() ? GeneralParam.GetInt32("Site", "AnyCard.MinimumSize", MAX_TRACK_DATA_CHARS) : 20;
    }

    /// <summary>
    /// Used by views to check maximum size of input track_number control.
    /// </summary>
    /// <returns></returns>
    public static int MaximumSize()
    {
      return AdmitAnyData() ? 50 : 20;
    }

    /// <summary>
    /// Encoding system
    /// </summary>
    /// <returns></returns>
    public static bool CardEncodeSystem()
    {
      return CardTrackData.AdmitAnyData() && GeneralParam.GetBoolean("Site", "AnyCard.Encode.Enabled", false);
    }

    /// <summary>
    /// Return the size of encodig prefix
    /// </summary>
    /// <returns></returns>
    public static int PrefixLenght()
    {
      if (!CardTrackData.CardEncodeSystem())
      {
        return 0;
      }

      return GeneralParam.GetString("Site", "AnyCard.Encode.CardNumberPrefix", "").Length;
    }

    /// <summary>
    /// Return minimum size of the trackNumber
    /// </summary>
    /// <returns></returns>
    public static int MinimumSizeWithPrefix()
    {
      // Example: maximum 50 with a 2-character prefix allows 48, so a configured minimum of 60 is
      // capped to 48.
      int iMaxAllowed = AdmitAnyData() ? MaximumSize() - PrefixLenght() : MaximumSize();
      return MinimumSize() <= iMaxAllowed ? MinimumSize() : iMaxAllowed;
    }
    
    /// <summary>
    /// Returns a Track Data represented by the parameters.
    /// </summary>
    /// <param name="SiteId">Site identifier from general parameters.</param>
    /// <param name="Sequence">Sequence number.</param>
    /// <returns>The site identifier with 4 digits followed by the zero padded sequence number.</returns>
    public static String MakeInternalTrackData(Int32 SiteId, Int64 Sequence)
    {
      String sFormatNumber;

      // 9 sequence digits plus 4 site digits give 13 = MAX_TRACK_DATA_CHARS. With AnyCard and a
      // minimum of 20, the sequence gets 16 digits.
      int iMinimumDataTrack = 9;
      if (CardTrackData.AdmitAnyData())
      {
        iMinimumDataTrack = MinimumSizeWithPrefix();
        // From this valor, subtract 4 -> it's added always SiteId (length = 4)
        iMinimumDataTrack -= 4;
        iMinimumDataTrack = iMinimumDataTrack < 9 ? 9 : iMinimumDataTrack;
      }
      sFormatNumber = "{0:D" + iMinimumDataTrack.ToString() + "}";

      // Values longer than their width are not truncated, so a site id above 9999 shifts the
      // sequence.
      return String.Format("{0:D4}", SiteId) + String.Format(sFormatNumber , Sequence);
    } // MakeInternalTrackData
    #endregion

    #region "Enums"

    public enum CardsType
    {
      PLAYER = 0,
      MOBILE_BANK = 1
    } // CardsType

    #endregion

    #region "Internal Enums"

    public enum CriptMode
    {
      NONE = 0,
      WCP = 1
    }

    public enum TrackDataType
    {
      Internal = 0,
      External = 1

    }
    #endregion

    #region "Constants"

    /// <summary>
    /// Key for the encriptation method
    /// </summary>
    private static Byte[] TRACKDATA_CRYPTO_KEY = { 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00, 0x00 };
    /// <summary>
    /// Initialization Vector
    /// </summary>
    private static Byte[] TRACKDATA_CRYPTO_IV = { 0x01 };

    /// <summary>
    /// Invalid track data
    /// </summary>
    public const String INVALID_TRACKDATA = "* * * * * * * *";

    /// <summary>
    /// Maximum number of track data character
    /// </summary>
    public const Int32 MAX_TRACK_DATA_CHARS = 13;

    /// <summary>
    /// Max keysize
    /// </summary>
    public const Int32 RC4_KEY_SIZE = 64;
    #endregion

  }

}
