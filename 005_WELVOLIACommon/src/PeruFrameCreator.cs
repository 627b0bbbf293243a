/*
 * Builds the fixed-width ASCII frames for Peru reporting: a "T" technical frame carrying event
 * bits and an "E" economical frame carrying meters. Each builder pads or cuts the registration
 * codes to fixed widths and writes a two-character placeholder after the command letter.
 * ComputeCRC then overwrites that placeholder with a CRC-16 of everything after it. PeruFrameItem
 * and PeruFrameItemList hold field descriptions with their lengths and a summed header length.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Text;
  using System.Net;
  using WELVOLIA.Common.PeruMCYT;

  /// <summary>
  /// Describes one frame field: its content, an optional abbreviation (empty with the two-argument
  /// constructor) and its length.
  /// </summary>
  class PeruFrameItem
  {
    internal String m_contenido;
    internal String m_abreviatura;
    internal Int32 m_longitud;

    internal PeruFrameItem(String Contenido, String Abreviatura, Int32 Longitud)
    {
      m_contenido = Contenido;
      m_abreviatura = Abreviatura;
      m_longitud = Longitud;
    } // PeruFrameItem
    internal PeruFrameItem(String Contenido, Int32 Longitud)
    {
      m_contenido = Contenido;
      m_abreviatura = "";
      m_longitud = Longitud;
    } // PeruFrameItem
  }
  class PeruFrameItemList : List<PeruFrameItem>
  {
    private Int32 m_header_length;
    /// <summary>
    /// Sums the lengths of the items added so far. HeaderLength stays 0 until this is called and
    /// does not count items added afterwards.
    /// </summary>
    public void HeaderEnd()
    {
      m_header_length = 0;
      foreach (PeruFrameItem _item in this)
      {
        m_header_length += _item.m_longitud;
      }
    }
    public Int32 HeaderLength
    {
      get
      {
        return m_header_length;
      }
    }

  }

  public static class PeruFrameCreator
  {
    const string METER_FORMAT = "0000000000";
    const string DATE_FORMAT = "yyMMddHHmmss";

    /// <summary>
    /// Frames of three bytes or fewer are left as they are. Bytes 1 and 2 are cleared, and the CRC
    /// is taken over byte 3 to the end. On a little-endian host the network-order conversion makes
    /// byte 1 the high byte of the 16-bit result.
    /// </summary>
    private static void ComputeCRC(Byte[] Frame)
    {
      Byte[] _to_hash;
      Byte[] _sum;

      if(Frame.Length <= 3)
      {
        return;
      }

      Crc16Ccitt _crc = new Crc16Ccitt(InitialCrcValue.NonZero1);

      // Set the crc to 0
      Frame[1] = 0;
      Frame[2] = 0;

      _to_hash = new Byte[Frame.Length - 3];
      Array.Copy(Frame, 3, _to_hash, 0, _to_hash.Length);

      _sum = BitConverter.GetBytes(IPAddress.HostToNetworkOrder((Int16)_crc.ComputeChecksum(_to_hash)));

      Frame[1] = _sum[0];     // Most Significant
      Frame[2] = _sum[1];     // Lest Significant

    }
    public static Byte[] TechnicalFrame(String SiteRegister, String MachineRegister, String EboxMacAddress, DateTime EventDateTime, PeruEvents.ENUM_TECHNICAL_EVENTS Event)
    {
      return TechnicalFrame(SiteRegister, MachineRegister, EboxMacAddress, EventDateTime, (1 << (int)Event));
    } // TechnicalFrame

    public static Byte[] TechnicalFrame(String SiteRegister, String MachineRegister, String EboxMacAddress, DateTime EventDateTime, Int64 TechnicalEventFlags)
    {
      StringBuilder _sb;
      Byte[] _frame;
      String _errors;

      // COMMAND            1   char    "T"
      // CRC                2   byte    (set by ComputeCRC)
      // SITE_CR            9   char[9]
      // MACHINE_CR         8   char[8]
      // SAS_MAC_ADDR      12   char[12]
      // EVENT_DATE        12   char[12]
      // TECH_EVENTS       10   char[10]

      SiteRegister = (SiteRegister ?? "").Trim().PadLeft(9, '0').Substring(0, 9);
      // Codes are zero-padded on the left and then cut to width: site "123" becomes "000000123",
      // and a longer value keeps only its first characters.
      MachineRegister = (MachineRegister ?? "").Trim().PadLeft(8, '0').Substring(0, 8);

      // The MAC loses "MAC", dashes and spaces, then is space-padded on the right to 12, so "MAC
      // 00-1A-2B-3C-4D-5E" becomes "001A2B3C4D5E".
      EboxMacAddress = (EboxMacAddress ?? "").Replace("MAC", "").Replace("-", "").Replace(" ", "").Trim().PadRight(12, ' ').Substring(0, 12);

      _sb = new StringBuilder();
      _sb.Append("T");
      // Placeholder for the two CRC bytes.
      _sb.Append("00");
      _sb.Append(SiteRegister);
      _sb.Append(MachineRegister);
      _sb.Append(EboxMacAddress);
      _sb.Append(EventDateTime.ToString(DATE_FORMAT));

      _errors = "";
      // Writes ten characters, one for each bit from 1 to 10 in that order; bit 0 is not written.
      // Example: flags 0x22 (bits 1 and 5) give "1000100000", making the whole frame 54 bytes.
      for (int _index = (int)PeruEvents.ENUM_TECHNICAL_EVENTS.PERU_TECHNICAL_EVENT_SAS_MACHINE_DISCONNECTED;
           _index <= 10;
           _index++)
      {
        Int64 _flag;

        _flag = 1 << _index;

        if ((TechnicalEventFlags & _flag) == _flag)
        {
          _errors += "1";
        }
        else
        {
          _errors += "0";
        }
      } // for
      _sb.Append(_errors);

      _frame = Encoding.ASCII.GetBytes(_sb.ToString());
      ComputeCRC(_frame);

      return _frame;
    } // TechnicalFrame

    /// <summary>
    /// Layout: "E", CRC, site 9, machine 8 and date 12, then the fixed fields "1" and "0001".
    /// CoinIn, CoinOut and Jackpot follow as 10 digits each, then a zero 10-digit field, "01000"
    /// and another zero 10-digit field, 92 bytes in all.
    /// </summary>
    public static Byte[] EconomicalFrame(String SiteRegister, String MachineRegister, DateTime EventDateTime,
                                        Decimal CoinIn, Decimal CoinOut, Decimal Jackpot)
    {
      StringBuilder _sb;
      Byte[] _frame;

      SiteRegister = (SiteRegister ?? "").Trim().PadLeft(9, '0').Substring(0, 9);
      MachineRegister = (MachineRegister ?? "").Trim().PadLeft(8, '0').Substring(0, 8);

      _sb = new StringBuilder();
      _sb.Append("E");

      _sb.Append("00");
      _sb.Append(SiteRegister);
      _sb.Append(MachineRegister);
      _sb.Append(EventDateTime.ToString(DATE_FORMAT));

      _sb.Append((1).ToString("0"));
      _sb.Append((1).ToString("0000"));

      Int64 _number;
      // Amounts go back to hundredths and are truncated: 123.456 gives 12345, written as
      // "0000012345".
      _number = (Int64) (CoinIn * 100);
      _sb.Append(_number.ToString(METER_FORMAT));
      _number = (Int64) (CoinOut * 100);
      _sb.Append(_number.ToString(METER_FORMAT));
      _number = (Int64) (Jackpot * 100);
      _sb.Append(_number.ToString(METER_FORMAT));

      _sb.Append((0).ToString(METER_FORMAT));

      _sb.Append((1000).ToString("00000"));
      _sb.Append((0).ToString(METER_FORMAT));

      _frame = Encoding.ASCII.GetBytes(_sb.ToString());
      ComputeCRC(_frame);

      return _frame;
    } // EconomicalFrame
  }
}
