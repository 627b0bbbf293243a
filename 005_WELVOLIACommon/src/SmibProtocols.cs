/*
 * Holds the chosen SMIB communication type and the configuration for pulse-based I/O. GetProtocol
 * and the nested parsing helpers map exact, case-sensitive enum names to values and fall back to
 * NONE, NOT_DEFINED or UNKNOWN. The nested PCDProtocolConfiguration keeps polling timeouts plus 16
 * input and 2 output port descriptors. The constructor creates all of these with unconfigured
 * defaults, and callers then fill them in place through the accessors.
 */
using System;

namespace WELVOLIA.Common
{
  public class SmibProtocols
  {

    public SMIB_COMMUNICATION_TYPE Protocol;
    public PCDProtocolConfiguration PcdParams;

    public SmibProtocols()
    {
      this.PcdParams = new PCDProtocolConfiguration();
    }

    /// <summary>
    /// "SAS" gives SAS, while "sas", an empty string or null falls through to NONE.
    /// </summary>
    public SMIB_COMMUNICATION_TYPE GetProtocol(string ProtocolString)
    {
      if (string.Equals(ProtocolString, SMIB_COMMUNICATION_TYPE.PULSES.ToString()))

        return SMIB_COMMUNICATION_TYPE.PULSES;

      else if (string.Equals(ProtocolString, SMIB_COMMUNICATION_TYPE.WCP.ToString()))

        return SMIB_COMMUNICATION_TYPE.WCP;

      else if (string.Equals(ProtocolString, SMIB_COMMUNICATION_TYPE.SAS.ToString()))

        return SMIB_COMMUNICATION_TYPE.SAS;

      else
        return SMIB_COMMUNICATION_TYPE.NONE;
    }

    public class PCDProtocolConfiguration
    {

      /// <summary>
      /// Polling timeouts in milliseconds, as the constructor values show: 30000 is 30 seconds.
      /// </summary>
      public struct Polling
      {
        public UInt32 MetersIdle;       // Timeout when no session is opened
        public UInt32 MetersInSession;  // Timeout when user session is opened
        public UInt32 MetersOnCashout;  // Timeout when creation of voucher is ongoing
        public UInt32 CashoutFinished;  // Timeout to poll the meters after the creation of VOUCHER_ACK or VOUCHER_NACK
      }

      /// <summary>
      /// PCDPort is a class, so InputPort and OutputPort hand out the stored instance, and callers
      /// configure a port by changing it in place.
      /// </summary>
      [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential)]
      // Used to store pcd parameters
      public class PCDPort
      {
        public Int32 PcdIoNumber;       // PcdIoNumber (0-15)
        public PortType PcdIoType;      // PortType (METER, DOOR, CASH_IN)

        public Int64 CodeNumber;            // Code Number (-1 not configured)
        public decimal CodeNumberMultiplier;    // Multiplier to adjust CodeNumber to credits

        public EdgeType PulseEdgeType;  // Pulse edge type (UP, DOWN)
        public UInt32 TimePulseDownMs;    // Pulse down
        public UInt32 TimePulseUpMs;      // Pulse Up
        public PCDPort()
        {
          PcdIoNumber = -1;
          CodeNumber = -1;
          PcdIoType = PortType.NOT_DEFINED;
          CodeNumberMultiplier = 0;
          PulseEdgeType = EdgeType.UNKNOWN;
          TimePulseDownMs = 0;
          TimePulseUpMs = 0;
        }
      }

      public enum PortType { NOT_DEFINED = 0, METER = 1, DOOR = 2, CASH_IN = 3, SHUTDOWN = 4 };
      public enum IoType { INPUT = 1, OUTPUT = 2 };
      /// <summary>
      /// EdgeType values are single bits in the high nibble covered by PCD_PULSES_TYPE_MASK (0xF0),
      /// while the IoType values fit within PCD_IO_TYPE_MASK (0x0F).
      /// </summary>
      public enum EdgeType { UNKNOWN = 0x00, PULSE_UP = 0x10, PULSE_DOWN = 0x20, SIGNAL_UP_DOWN = 0x40, SIGNAL_DOWN_UP = 0x80 };

      /// <summary>
      /// Every door code includes the PCD_DOOR_MASK bit: for example, 0x00010011 &amp; 0x00010000
      /// is non-zero.
      /// </summary>
      public enum DoorCodes
      {
        SLOT_DOOR = 0x00010011,
        DROP_DOOR = 0x00010013,
        CARD_CAGE = 0x00010015,
        CASHBOX_DOOR = 0x00010019,
        BELLY_DOOR = 0x0001001D
      };

      public enum OutputCodes
      {
        SHUTDOWN = 0x00,
        CASH_IN = 0x01
      };

      public const Int32 PCD_NUM_INPUT_PORTS = 16;
      public const Int32 PCD_NUM_OUTPUT_PORTS = 2;

      public const Int64 PCD_NULL_VALUE = -1;

      public const Int32 PCD_DOOR_MASK = 0x00010000;
      public const Int32 PCD_PORT_METER_MASK = 0x00002000;
      public const Int32 PCD_IO_TYPE_MASK = 0x0000000F;
      public const Int32 PCD_PULSES_TYPE_MASK = 0x000000F0;


      Polling m_polling_params;
      PCDPort[] m_input_ports;
      PCDPort[] m_output_ports;

      /// <summary>
      /// Each port slot gets its own unconfigured PCDPort, so the accessors never return null for a
      /// valid index.
      /// </summary>
      public PCDProtocolConfiguration()
      {
        m_polling_params.MetersIdle = 30000;      // 30 seconds
        m_polling_params.MetersInSession = 5000;  // 5 seconds
        m_polling_params.MetersOnCashout = 1000;  // 1 second
        m_polling_params.CashoutFinished = 5;     // Immediate

        // Prepare ports
        // Inputs
        m_input_ports = new PCDPort[PCD_NUM_INPUT_PORTS];
        m_output_ports = new PCDPort[PCD_NUM_OUTPUT_PORTS];

        for (Int16 in_port_idx = 0; in_port_idx < PCD_NUM_INPUT_PORTS; in_port_idx++)
        {
          m_input_ports[in_port_idx] = new PCDPort();
        }

        for (Int16 out_port_idx = 0; out_port_idx < PCD_NUM_OUTPUT_PORTS; out_port_idx++)
        {
          m_output_ports[out_port_idx] = new PCDPort();
        }
      }

      /// <summary>
      /// Polling is a struct, so the getter returns a copy; a change takes effect only when a
      /// modified copy is assigned back through the setter.
      /// </summary>
      public Polling PollingParams
      {
        get
        {
          return m_polling_params;
        }

        set
        {
          m_polling_params = value;
        }
      }

      /// <summary>
      /// PortNumber is a raw array index, 0 to 15 for inputs and 0 to 1 for outputs; any other
      /// value throws IndexOutOfRangeException.
      /// </summary>
      public PCDPort InputPort(int PortNumber)
      {
        return m_input_ports[PortNumber];
      }

      public PCDPort OutputPort(int PortNumber)
      {
        return m_output_ports[PortNumber];
      }

      /// <summary>
      /// Returns NOT_DEFINED for any unmatched text, including "NOT_DEFINED" itself through the
      /// fallback.
      /// </summary>
      public PortType GetPortType(string PortTypeString)
      {
        if (string.Equals(PortTypeString, PortType.CASH_IN.ToString()))

          return PortType.CASH_IN;
        else if (string.Equals(PortTypeString, PortType.DOOR.ToString()))

          return PortType.DOOR;
        else if (string.Equals(PortTypeString, PortType.METER.ToString()))

          return PortType.METER;
        else if (string.Equals(PortTypeString, PortType.SHUTDOWN.ToString()))

          return PortType.SHUTDOWN;

        return PortType.NOT_DEFINED;
      }

      /// <summary>
      /// Only the four named edge types match; other strings, such as "UNKNOWN" or "pulse_up", map
      /// to UNKNOWN.
      /// </summary>
      public EdgeType GetEdgeType(string EdgeTypeString)
      {
        if (string.Equals(EdgeTypeString, EdgeType.PULSE_UP.ToString()))

          return EdgeType.PULSE_UP;
        else if (string.Equals(EdgeTypeString, EdgeType.PULSE_DOWN.ToString()))

          return EdgeType.PULSE_DOWN;
        else if (string.Equals(EdgeTypeString, EdgeType.SIGNAL_UP_DOWN.ToString()))

          return EdgeType.SIGNAL_UP_DOWN;
        else if (string.Equals(EdgeTypeString, EdgeType.SIGNAL_DOWN_UP.ToString()))

          return EdgeType.SIGNAL_DOWN_UP;

        return EdgeType.UNKNOWN;
      }
      // Polling Interval: 5s
      //    When a cashing session is opened polling interval will be set to 5 seconds, when it's closed back to 30 seconds
    }
  }
}
