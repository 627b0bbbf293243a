/*
 * Turns a JetScan error into the application's alarm code and severity. JetScan4091 fills Code and
 * Denomination from the characters of a received message and reads both methods to build an error
 * event. The enum lists the denomination characters for euro notes.
 */
using System;

using System.Linq;
using System.IO.Ports;
using System.Net.Sockets;
using WELVOLIA.Common;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Denomination Codes for Euro currency.
  /// </summary>
  public enum JetScanEuroDenomination
  {
    /// <summary>
    /// Each member's value is a character code, so a received character cast to this enum matches a
    /// member directly, e.g. 'A' gives Ten.
    /// </summary>
    Five = '5',
    Ten = 'A',
    Twenty = 'B',
    Fifty = 'D',
    Hundred = 'E',
    Two_Hundred = 'F',
    Five_Hundred = 'G'
  }

  /// <summary>
  /// Class that define an error from the JetScan.
  /// </summary>
  public class JetScanError
  {
    //Properties
    private JetScanErrorCode m_code;
    /// <summary>
    /// Stays the null character when no denomination character was set, which GetAlarmSeverity maps
    /// to Error.
    /// </summary>
    private Char m_denomination;

    #region Properties
    /// <summary>
    /// Gets JetScan error code.
    /// </summary>
    public JetScanErrorCode Code
    {
      get { return m_code; }
      set { m_code = value; }
    }

    /// <summary>
    /// Gets JetScan optional denomination error code.
    /// </summary>
    public Char Denomination
    {
      get { return m_denomination; }
      set { m_denomination = value; }
    }
    #endregion
    #region Public Functions
    
    /// <summary>
    /// Returns a BralaviaGUI AlarmCode 
    /// </summary>
    public AlarmCode GetAlarmCode()
    {
      // The code is a received character cast to the enum, so it can carry a value with no named
      // member; such a value also lands in the default case.
      switch ( m_code )
      {
        case JetScanErrorCode.No_Call:
          return AlarmCode.Reader_No_Call;
        case JetScanErrorCode.Stranger_Detected:
          return AlarmCode.Reader_Stranger_Detected;
        case JetScanErrorCode.Strap_Limit:
          return AlarmCode.Reader_Strap_Limit;
        case JetScanErrorCode.Denomination_Change:
          return AlarmCode.Reader_Denomination_Changed;
        case JetScanErrorCode.Suspect_Document:
          return AlarmCode.Reader_Suspect_Document;
        case JetScanErrorCode.Chain_Detected:
          return AlarmCode.Reader_Chain_Detected;
        case JetScanErrorCode.Double_Detected:
          return AlarmCode.Reader_Double_Detected;
        case JetScanErrorCode.Jam_Detected:
          return AlarmCode.Reader_Jam_Detected;
        case JetScanErrorCode.Facing_Error:
          return AlarmCode.Reader_Facing_Error;
        case JetScanErrorCode.Orientation_Error:
          return AlarmCode.Reader_Orientation_Error;
        case JetScanErrorCode.Combined_Denom_And_Strap:
          return AlarmCode.Reader_Combined_Denomination_Change_Strap_Limit;
        case JetScanErrorCode.Stacker_Full:
          return AlarmCode.Reader_Stacker_Full;
        case JetScanErrorCode.UndefinedElements:
          return AlarmCode.Reader_Undefined_Elements;
        case JetScanErrorCode.No_Count:
          return AlarmCode.Reader_No_Count;
        // Codes without their own alarm code map to Unknown.
        default:
          return AlarmCode.Unknown;
      }
    }

    /// <summary>
    /// Returns the alarm severity according to the denomination code.
    /// </summary>
    public AlarmSeverity GetAlarmSeverity()
    {
    
      // Severity depends only on the denomination character. The listed letters give Warning, e.g.
      // 'B', and anything else, such as '5' or the null character, gives Error.
      switch ( m_denomination )
      {
        case 'A':
        case 'B':
        case 'C':
        case 'D':
        case 'E':
        case 'F':
        case 'G':
        case 'H':
        case 'I':
        case 'J':
        case 'K':
        case 'L':
        case 'N':
        case 'X':
          return AlarmSeverity.Warning;
        default:
          return AlarmSeverity.Error;
      }
    }

    #endregion
  }
}
