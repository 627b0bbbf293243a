/*
 * Wraps a SerialPort for a framed request and reply protocol. Initialize opens the port with the
 * configured settings and stores the CommunicationParams that ReceiveCommand reads its timeout and
 * size limit from, so it must run first. SendCommand clears pending input and writes the UTF-8
 * bytes of a command. ReceiveCommand polls byte by byte until a frame ends. Both lock on the port
 * object, so a send and a receive never interleave.
 */
namespace WELVOLIA.Common.NoteScanner
{
  using System;
  using System.IO;
  using System.IO.Ports;
  using System.Threading;
  using Bralavia.Logger;
  using Bralavia.Utilities;

  public class SerialCom : ICommunication
  {
    #region " Constants"

    /// <summary>
    /// ASCII control bytes: STX starts a frame, ETX ends it, and ACK or NACK is a one-byte answer.
    /// </summary>
    private const Byte STX = 0x02;
    private const Byte ETX = 0x03;
    private const Byte ACK = 0x06;
    private const Byte NACK = 0x15;

    #endregion

    #region " Attributes"
    private SerialConfigParams m_config_params;
    private CommunicationParams m_com_params;
    private SerialPort m_serial_port;

    #endregion

    #region " Constructor"
    public SerialCom(SerialConfigParams ConfigParams)
    {
      m_config_params = ConfigParams;
    }
    #endregion
    #region " Public methods "

    /// <summary>
    /// Initialize Communication
    /// </summary>
    /// <param name="Params"></param>
    /// <returns></returns>
    public Boolean Initialize(Object Params)
    {
      int int_baudrate;
      int int_databits;

      // Parsed outside the try, so a parse failure reaches the caller instead of returning false.
      int_baudrate = Int32.Parse(CommonScannerFunctions.ReturnStringBaudrate(m_config_params.BaudRate));
      int_databits = Int32.Parse(CommonScannerFunctions.ReturnStringDatabits(m_config_params.DataBits));
      try
      {
        
        m_com_params = (CommunicationParams)Params;

        // Settings are applied only when the port object is first created; later calls reopen the
        // same object.
        if (m_serial_port == null)
          m_serial_port = new SerialPort(m_config_params.ComPort, int_baudrate,
            m_config_params.ParityCom, int_databits, m_config_params.StopBits);

        if (m_serial_port.IsOpen)
          m_serial_port.Close();

        m_serial_port.Open();
        // DTR and RTS are raised after opening.
        m_serial_port.DtrEnable = true;
        m_serial_port.RtsEnable = true;

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        return false;
      }


    }

    /// <summary>
    /// Is PORT Open
    /// </summary>
    /// <returns></returns>
    public Boolean IsInitialized()
    {

      try
      {
        return m_serial_port != null && m_serial_port.IsOpen;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    }

    /// <summary>
    /// Send command data
    /// </summary>
    /// <param name="Command"></param>
    /// <returns></returns>
    public Boolean SendCommand(String Command)
    {
      Byte[] ArrByte;


      ArrByte = GetBytes(Command);


      try
      {
        // Locking a null port throws, so calling this before Initialize or after CloseConnection
        // ends in the catch and returns false.
        lock (m_serial_port)
        {
          // Drops stale input so the next ReceiveCommand reads only the reply to this command.
          m_serial_port.DiscardInBuffer();
          m_serial_port.Write(ArrByte, 0, ArrByte.Length);

          return true;
        }
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }


      return false;
    }

    /// <summary>
    /// Receive Command data
    /// </summary>
    /// <param name="Command"></param>
    /// <returns></returns>
    public Boolean ReceiveCommand(out String Command)
    {
      Byte _byte;
      int _ini_ticks;
      long _elapsed_ticks;
      Boolean _end_sequence;
      MemoryStream _memory_string;
      

      _end_sequence = false;
      _memory_string = new MemoryStream();
      Command = "";

      try
      {
        lock (m_serial_port)
        {

          _ini_ticks = Environment.TickCount;


          _elapsed_ticks = Tools.GetElapsedTicks(_ini_ticks);

          

          // Stops when the time returned by GetElapsedTicks exceeds ACK_TIMEOUT, when the buffer
          // grows past MAX_SIZE (so up to MAX_SIZE + 1 bytes), or when a frame ends.
          while (   _elapsed_ticks <= m_com_params.ACK_TIMEOUT 
                 && _memory_string.Length <= m_com_params.MAX_SIZE 
                 && _end_sequence == false)
          {

            if (!m_serial_port.IsOpen)
            {
              // The port closed mid-read; Command is still empty.
              return false;
            }

            if (m_serial_port.BytesToRead > 0)
            {
              _byte = (byte)m_serial_port.ReadByte();


              // Bytes before an STX are discarded, and the STX itself is kept. For input 41 02 42
              // 03, Command becomes STX, 'B', ETX and the method returns true.
              if (_byte.Equals(STX))
              {
                // Charge full Frame
                _memory_string = new System.IO.MemoryStream();
              }

              if (_byte.Equals(ETX))
              {
                // End Frame
                _end_sequence = true;
              }

              // An ACK or NACK replaces anything buffered, so Command is that single byte.
              if (_byte.Equals(ACK) || _byte.Equals(NACK))
              {
                // Comando respondido
                // SE debe de recibir la respuesta a continuacion
                _end_sequence = true;
                _memory_string = new MemoryStream();
              }

              _memory_string.WriteByte(_byte);
            }
            else
            {
              // Without data, waits 10 ms before polling again.
              Thread.Sleep(10);
            }

            _elapsed_ticks = Tools.GetElapsedTicks(_ini_ticks);

            
          }

        }

        Command = GetString(_memory_string.ToArray());

        // False after a timeout or the size limit, even though Command then holds the partial
        // bytes read.
        return _end_sequence;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);

        Command = String.Empty;


        return false;
      }

    }

    /// <summary>
    /// Close connection
    /// </summary>
    /// <returns></returns>
    public Boolean CloseConnection()
    {
      try
      {
        if (m_serial_port != null)
        {
          // Pending input is dropped before closing; on success the port is released and nulled,
          // so the next Initialize builds a new one.
          m_serial_port.DiscardInBuffer();
          m_serial_port.Close();
          m_serial_port.Dispose();
          m_serial_port = null;
        }

        return true;
      }
      catch (Exception ex)
      {
        Log.Exception(ex);
      }


      return false;
    }

    #endregion

    #region " Private methods "

    /// <summary>
    /// Return Bytes from string
    /// </summary>
    /// <param name="str"></param>
    /// <returns></returns>
    private static Byte[] GetBytes(String str)
    {
      Byte[] _bytes;

      // Encoded as UTF-8, one byte per ASCII char, so "AB" becomes two bytes: 41 42.
      _bytes = System.Text.Encoding.UTF8.GetBytes(str);

      return _bytes;
    }

    /// <summary>
    /// Return String from bytes array
    /// </summary>
    /// <param name="bytes"></param>
    /// <returns></returns>
    private static String GetString(Byte[] bytes)
    {
      // Replies are decoded as UTF-8, as commands are encoded by GetBytes.
      return System.Text.Encoding.UTF8.GetString(bytes);
    }


    #endregion
  }
}
