/*
 * Talks to a note scanner over a serial port. Initialize opens the port from the stored
 * SerialConfigParams and takes timeout and size limits from the CommunicationParams it is given.
 * SendCommand writes a UTF-8 command, and ReceiveCommand polls until a framed reply, an ACK or a
 * NACK arrives. Sends and receives lock on the SerialPort object, so they never interleave.
 * Initialize must run before the other calls, and CloseConnection releases the port.
 */
using System;
using System.Text;
using System.IO;
using System.IO.Ports;
using System.Threading;

namespace WELVOLIA.Common.NoteScanner
{
  public class SerialCom : ICommunication
  {

    /// <summary>
    /// STX restarts a reply and ETX completes it. ACK and NACK each form a complete reply on their
    /// own.
    /// </summary>
    private const Byte STX = 0x02;
    private const Byte ETX = 0x03;
    private const Byte ACK = 0x06;
    private const Byte NACK = 0x15;


    SerialConfigParams m_config_params;
    CommunicationParams m_com_params;
    SerialPort m_serial_port;

    public SerialCom(SerialConfigParams ConfigParams)
    {
      m_config_params = ConfigParams;
    }

    public Boolean Initialize(Object Params)
    {
      Int32 baudRate;
      Int32 dataBits;

      // These parses run outside the try, so a config value that does not parse throws to the
      // caller instead of returning false.
      baudRate = Int32.Parse(CommonScannerFunctions.ReturnStringBaudrate(m_config_params.BaudRate));
      dataBits = Int32.Parse(CommonScannerFunctions.ReturnStringDatabits(m_config_params.DataBits));


      try
      {
        // The cast comes first, so a Params of another type is logged and returns false before any
        // port is touched.
        m_com_params = (CommunicationParams)Params;

        // The port object is created once and reused; calling Initialize on an open port closes it
        // and opens it again.
        if (m_serial_port == null)
        {
          m_serial_port = new SerialPort(m_config_params.ComPort, baudRate, m_config_params.ParityCom, dataBits, m_config_params.StopBits);
        }

        if (m_serial_port.IsOpen)
        {
          m_serial_port.Close();
        }

        m_serial_port.Open();
        m_serial_port.DtrEnable = true;
        m_serial_port.RtsEnable = true;

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Before Initialize has created the port, reading IsOpen throws; the catch logs it and returns
    /// false.
    /// </summary>
    public Boolean IsInitialized()
    {
      try
      {
        return m_serial_port.IsOpen;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
    }

    public Boolean SendCommand(String Command)
    {
      Byte[] cmd;

      // Convert the command string to a byte array
      cmd = GetBytes(Command);

      try
      {
        // Old input is discarded so the next ReceiveCommand only sees what arrives after this
        // command.
        lock (m_serial_port)
        {
          // Discard old data in the input buffer
          m_serial_port.DiscardInBuffer();
          // Send the user's text straight out the port
          m_serial_port.Write(cmd, 0, cmd.Length);

          return true;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    public Boolean ReceiveCommand(out String Command)
    {
      Byte _data_received;
      Int32 _tick0;
      Int64 _diff_ticks;
      MemoryStream _stream;
      Boolean _received_entire_data;
      Boolean _device_status;

      _device_status = false;
      _received_entire_data = false;
      _stream = new MemoryStream();
      Command = "";

      try
      {
        lock (m_serial_port)
        {
          _tick0 = Environment.TickCount;
          _diff_ticks = Misc.GetElapsedTicks(_tick0);

          // The loop stops on timeout, when the buffer grows past MAX_SIZE, or when a complete
          // reply has arrived. Only the last case returns true; in the others the partial bytes
          // still come back in Command.
          while (_diff_ticks <= m_com_params.ACK_TIMEOUT && _stream.Length <= m_com_params.MAX_SIZE && !_received_entire_data)
          {
            if (!m_serial_port.IsOpen)
            {
              return false;
            }

            if (m_serial_port.BytesToRead > 0)
            {
              _data_received = (Byte)m_serial_port.ReadByte();

              // STX restarts the buffer, so bytes before it are dropped. Each byte, markers
              // included, is written after these checks, so noise, STX, A, B, ETX yields STX A B
              // ETX.
              if (_data_received.Equals(STX))
              {
                //Lets make sure we have a new command
                _stream = new MemoryStream();
              }

              if (_data_received.Equals(ETX))
              {
                _received_entire_data = true;
              }

              // ACK or NACK ends the read and resets the buffer, so Command is that single byte
              // even if a frame was in progress.
              if (_data_received.Equals(ACK) || _data_received.Equals(NACK))
              {
                _received_entire_data = true;
                //Lets make sure we have a new command
                _stream = new MemoryStream();
              }

              _stream.WriteByte(_data_received);
            }
            else
            {
              // With nothing to read, it sleeps 10 ms before checking again.
              Thread.Sleep(10);
            }

            _diff_ticks = Misc.GetElapsedTicks(_tick0);
          }
        }

        // Convert the received data to a readable string and return whether it was received entirely
        Command = GetString(_stream.ToArray());

        return _received_entire_data;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        Command = String.Empty;

        // _device_status is never set after its initial false, so an exception always returns
        // false with an empty Command.
        return _device_status;
      }


    }

    /// <summary>
    /// Discards pending input, closes and disposes the port; with no port created it just returns
    /// true.
    /// </summary>
    public Boolean CloseConnection()
    {
      try
      {
        if (m_serial_port != null)
        {
          m_serial_port.DiscardInBuffer();
          m_serial_port.Close();
          m_serial_port.Dispose();
        }

        return true;
      }
      catch (Exception _ex)
      {
            Log.Exception(_ex);
      }

      return false;
    }

    //------------------------------------------------------------------------------
    //----- Miscellaneous methods.


    // Convert a string to a byte array.
    private static Byte[] GetBytes(string str)
    {
      // Encodes the string as UTF-8, one byte per ASCII char. For example
      // "A" becomes 0x41. Replies are decoded as UTF-8 as well.
      byte[] bytes = System.Text.Encoding.UTF8.GetBytes(str);
      return bytes;
    }

    // Convert a byte array to a string.
    private static String GetString(byte[] bytes)
    {
      return System.Text.Encoding.UTF8.GetString(bytes);
    }

  }

}
