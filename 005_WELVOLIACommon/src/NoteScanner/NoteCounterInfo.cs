using System;

using System.IO.Ports;

using System.Net.Sockets;
using WELVOLIA.Common;

namespace WELVOLIA.Common.NoteScanner
{
  /// <summary>
  /// Possible Bill Counter models.
  /// </summary>
  public enum NoteCounterModel
  {
    None = 0,
    JetScan4091 = 1, // JetScan4091 Model
    /// <summary>
    /// This member takes the value 2.
    /// </summary>
    VirtualMachine
  }
                  
  /// <summary>
  /// Communication type of Bill Counter.
  /// </summary>
  public enum NoteCounterCommunication
  {
    Serial = 0, // Serial communication.
    File = 1, // File communication.
  }

  /// <summary>
  /// Communication port of Bill Counter.
  /// </summary>
  public enum NoteCounterPort
  {
    /// <summary>
    /// COM3 is stored as 3 and COM4 as 4; no stored value of 2 maps to a port.
    /// </summary>
    COM1 = 0,
    COM2 = 1,
    COM3 = 3,
    COM4 = 4,
  }

  /// <summary>
  /// Number of data bits 
  /// </summary>
  public enum NoteCounterDatabits
  {
    DATABITS_5 = 5,
    DATABITS_6 = 6,
    DATABITS_7 = 7,
    DATABITS_8 = 8,
    /// <summary>
    /// The enum values equal the real bit counts, so casts from the database store the count
    /// itself.
    /// </summary>
    DATABITS_9 = 9
  }

  /// <summary>
  /// Serial port bits per second.
  /// </summary>
  public enum NoteCounterBaudrate
  {
    /// <summary>
    /// The enum values equal the bit rates, for example BAUDRATE_9600 is 9600.
    /// </summary>
    BAUDRATE_75 = 75,
    BAUDRATE_110 = 110,
    BAUDRATE_134 = 134,
    BAUDRATE_150 = 150,
    BAUDRATE_300 = 300,
    BAUDRATE_600 = 600,
    BAUDRATE_1200 = 1200,
    BAUDRATE_1800 = 1800,
    BAUDRATE_2400 = 2400,
    BAUDRATE_4800 = 4800,
    BAUDRATE_7200 = 7200,
    BAUDRATE_9600 = 9600,
    BAUDRATE_14400 = 14400,
    BAUDRATE_19200 = 19200,
    BAUDRATE_38400 = 38400,
    BAUDRATE_57600 = 57600,
    BAUDRATE_115200 = 115200,
    BAUDRATE_128000 = 128000,
    BAUDRATE_256000 = 256000,
  }

  /// <summary>
  /// Class to hold a JetScan Info Serial Params and JetScan Model Params.
  /// </summary>
  public class NoteCounterInfo
  {
    /// <summary>
    /// Model and Communication are set after construction by GetScannerInfo; ApplicationId is not
    /// set there.
    /// </summary>
    public NoteCounterModel Model;
    public NoteCounterCommunication Communication;
    public Int64 ApplicationId;

    public NoteCounterInfo()
    {

    }
  }
}
