/*
 * Enums for PlaySafe events, terminal status values, shape modes and distance choices, plus
 * helpers that turn a status into localized text, parse a hex color and map a shape number to a
 * letter. Status values are 16-bit patterns, and both status translators first fold the value into
 * 0..65535 through MaskStatusToEnumStatus. TranslateStatusToString matches by growing hex
 * prefixes, while TranslateStatusSimplifiedToString needs an exact match.
 */
using System;
using System.Drawing;

namespace WELVOLIA.Common.PlaySafe
{
  public class PlaySafeCommon
  {
    public enum Events
    {
      RefreshStatus = 0,
      StartCardSession = 1,
      EndCardSession = 2
    } // Events

    /// <summary>
    /// The top hex digit gives the group (0x1000 free, 0x2000 playing, 0x4000 reserved, 0x8000
    /// blocked) and lower digits refine it. BLOCKED_SYSTEM and PLAYSAFE_BLOCKED both equal 0x8100,
    /// so they are one value and a switch case on one also matches the other.
    /// </summary>
    public enum Status
    {
      UNKNOWN = -1,
      NONE = 0x00,

      FREE = 0x1000,
      PLAYING = 0x2000,
      RESERVED = 0x4000,
      PLAYING_RESERVED = 0x2002,
      PLAYING_RESERVED_SOMEONEELSE = 0x2004,
      BLOCKED = 0x8000,
      BLOCKED_L1 = 0x8010,
      BLOCKED_L2 = 0x8020,
      BLOCKED_L3 = 0x8040,
      BLOCKED_SYS = 0x8080,
      BLOCKED_SYSTEM= 0x8100,

      // MASK STATUS
      PLAYSAFE_FREE              = 0x1100,
      PLAYSAFE_SOCIALDISTANCE    = 0x8400,
      PLAYSAFE_BLOCKED           = 0x8100,
      BLOCKED_PLAYSAFE_CLEANPENDING = 0X8200,
    } // Status

    //Use in Distance social for CurrentPosition and in ChangeDirection for case Distance
    public enum Shape_Mode
    {
      None = 0x00,
      Lineal = 0x01,
      Rectangular = 0x02,
      Circular = 0x03,
      Oval = 0x04
    }//Shape_Mode

    //Use in Distance social for set the distance DropDownList
    public enum Distance
    {
      /// <summary>
      /// System (100) is set apart from the plain distances 0 to 3.
      /// </summary>
      System = 100,
      Zero = 0,
      One = 1,
      Two = 2,
      Three = 3
    }

    
    public static String TranslateStatusToString(Status status)
    {
      String _out ;
      Int32 _inp;

      _out = String.Empty;
      _inp = (Int32)MaskStatusToEnumStatus(status);

      // The masks grow from the top: 0xF000, 0xFF00, 0xFFF0, 0xFFFF, since the shift binds before
      // the &. Each pass keeps one more hex digit and a later match overwrites an earlier one, so
      // the text is that of the longest known prefix. For 0x8012: 0x8000 gives BLOCKED, 0x8010
      // gives BLOCKED_L1 and 0x8012 matches nothing, so the result is BLOCKED_L1.
      for (Int32 _idx_nibble = 0; _idx_nibble < 4; _idx_nibble++)
      {
        // Extract one nibble each iteration.
        // Also 16 bits in order to use Hex format to translate to Int32 
        Int32 _tmp_nibble = 0xFFFF << (4 * (3 - _idx_nibble)) & 0xFFFF;

        // Apply mask to get nibble value
        Int32 _nibble = _inp & _tmp_nibble;
        String _result ;

        _result = String.Empty;

        switch ((PlaySafeCommon.Status)_nibble)
        {
          case PlaySafeCommon.Status.FREE:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_FREE");
            break;

          case PlaySafeCommon.Status.PLAYING:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYING");
            break;
  
          case PlaySafeCommon.Status.RESERVED:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_RESERVED");
            break;

          case PlaySafeCommon.Status.PLAYING_RESERVED:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYING_RESERVED");
            break;
          case PlaySafeCommon.Status.PLAYING_RESERVED_SOMEONEELSE:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYING_RESERVED_SOMEONEELSE");
            break;
          case PlaySafeCommon.Status.BLOCKED_L1:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_BLOCKED_L1");
            break;

          case PlaySafeCommon.Status.BLOCKED_L2:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_BLOCKED_L2");
            break;
          
          case PlaySafeCommon.Status.BLOCKED_L3:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_BLOCKED_L3");
            break;

          case PlaySafeCommon.Status.BLOCKED: 
          case PlaySafeCommon.Status.BLOCKED_SYS: 
          case PlaySafeCommon.Status.PLAYSAFE_BLOCKED:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_BLOCKED");
            break;

          case PlaySafeCommon.Status.PLAYSAFE_FREE:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYSAFE_FREE");
            break;

          case PlaySafeCommon.Status.PLAYSAFE_SOCIALDISTANCE:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYSAFE_SOCIALDISTANCE");
            break;
          case PlaySafeCommon.Status.BLOCKED_PLAYSAFE_CLEANPENDING:
            _result = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYSAFE_CLEANPENDING");
            break;

        }

        if (!String.IsNullOrEmpty(_result))
        {
          _out = _result;
        }
      }

      // With no known prefix the value is shown as four hex digits; UNKNOWN (-1) folds to 0xFFFF
      // and prints as [FFFF].
      if (String.IsNullOrEmpty(_out))
      {
        _out = String.Format("[{0:X4}]", _inp);
      }

      return _out;
    } // TranslateStatusToString

    public static String TranslateStatusSimplifiedToString(Status status)
    {
      String _out;

      _out = String.Empty;
      Int32 _masknempty;

      // Exact match only after folding: 0x8012 gives an empty string here, unlike
      // TranslateStatusToString.
      _masknempty = (Int32)MaskStatusToEnumStatus(status);
      switch (_masknempty)
      {
        case (Int32)PlaySafeCommon.Status.FREE:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_FREE");
          break;

        case (Int32)PlaySafeCommon.Status.PLAYING:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYING");
          break;

        case (Int32)PlaySafeCommon.Status.RESERVED:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_RESERVED");
          break;

        case (Int32)PlaySafeCommon.Status.PLAYING_RESERVED:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYING_RESERVED");
          break;
        case (Int32)PlaySafeCommon.Status.PLAYING_RESERVED_SOMEONEELSE:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYING_RESERVED_SOMEONEELSE");
          break;
        case (Int32)PlaySafeCommon.Status.BLOCKED_L1:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_BLOCKED_L1");
          break;

        case (Int32)PlaySafeCommon.Status.BLOCKED_L2:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_BLOCKED_L2");
          break;

        case (Int32)PlaySafeCommon.Status.BLOCKED_L3:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_BLOCKED_L3");
          break;

        case (Int32)PlaySafeCommon.Status.BLOCKED:
        case (Int32)PlaySafeCommon.Status.BLOCKED_SYS:
        case (Int32)PlaySafeCommon.Status.PLAYSAFE_BLOCKED:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_BLOCKED");
          break;

        case (Int32)PlaySafeCommon.Status.PLAYSAFE_FREE:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYSAFE_FREE");
          break;

        case (Int32)PlaySafeCommon.Status.PLAYSAFE_SOCIALDISTANCE:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYSAFE_SOCIALDISTANCE");
          break;

        case (Int32)PlaySafeCommon.Status.BLOCKED_PLAYSAFE_CLEANPENDING:
          _out = Resource.String("STR_ENUM_PLAY_SAFE_STATUS_PLAYSAFE_CLEANPENDING");
          break;

      }

      return _out;
    } // TranslateStatusSimplifiedToString

    //Summary: Parses the hex string to conver
    //Arguments: ColorHex
    //Output: Color
    public static System.Drawing.Color ConvertColorHexToRgb(String ColorHex)
    { 
      // FromHtml accepts forms such as #RRGGBB or a known color name; rebuilding from R, G and B
      // drops alpha and the name, giving a plain opaque color.
      System.Drawing.Color _color = System.Drawing.ColorTranslator.FromHtml(ColorHex);

      System.Drawing.Color _return_color = System.Drawing.Color.FromArgb(_color.R, _color.G, _color.B);
      
      return _return_color;
    } // ConvertColorHexToRgb

    public static Char GetShapeMode(Int32 Order)
    {
      Char _shape_mode;
      
      // Maps Shape_Mode numbers to letters: 1 gives L, 2 R, 3 C and 4 O; None or any other number
      // gives a space.
      switch (Order)
      {
        case (Int32)(PlaySafeCommon.Shape_Mode.Lineal):
          _shape_mode = 'L';
          break;
        case (Int32)(PlaySafeCommon.Shape_Mode.Rectangular):
          _shape_mode = 'R';
          break;
        case (Int32)(PlaySafeCommon.Shape_Mode.Oval):
          _shape_mode = 'O';
          break;
        case (Int32)(PlaySafeCommon.Shape_Mode.Circular):
          _shape_mode = 'C';
          break;
        default:
          _shape_mode = ' ';
          break;
      }

      return _shape_mode;
    } // GetShapeMode

    private static Status MaskStatusToEnumStatus(Status MaskStatus)
    {
      // Adds 65536 then takes the remainder, mapping -65536..65535 into 0..65535: -1 becomes
      // 0xFFFF and 0x8010 is unchanged. Values below -65536 stay negative, since the C# % operator
      // keeps the sign of the dividend.
      Status _status = (Status)(((Int32)MaskStatus + 65536) % 65536);
      return _status;
    }

  }
}
