/*
 * Reads barcodes from a serial port on a background thread and raises OnDataRead with the digits
 * it collects. On the first pass, Loop creates the port; on the next pass it opens the port; then
 * it reads. Each setup pass waits 5 seconds before the next, and any failure waits 30 seconds. A
 * barcode is complete once 50 ms pass with no new byte after the first digit arrived. StopReader
 * clears the run flag and closes the port, so a blocked read throws and the thread can exit before
 * Join returns.
 */
using System;
using System.IO.Ports;
using System.Text;
using System.Threading;
using WELVOLIA.Common.Interfaces;

namespace WELVOLIA.Common.DeviceAsKeyboardReaders
{
  internal class BarcodeReader : IDataReadingDevice
  {
    private SerialPort m_sp;

    #region IBarcodeReader Members

    public event DataDeviceReaderNotifyEvent OnDataRead;

    private Thread _thread;
    /// <summary>
    /// Written by the thread that calls StopReader and read by the loop thread, hence volatile.
    /// </summary>
    private volatile bool _runThread;

    /// <summary>
    /// A second call while the thread exists does nothing.
    /// </summary>
    public void StartReader()
    {
      if (_thread == null)
      {
        _thread = new Thread(Loop);
        _runThread = true;
        _thread.Start();
      }
    }
    public void StopReader()
    {
      if (_thread != null)
      {
        _runThread = false;
        // Closing the port makes a pending read throw, so the loop can see the cleared flag.
        SerialPort _sp = m_sp;
        if (_sp != null)
        {
          _sp.Close();
        }
        _thread.Join();
        _thread = null;
      }
    }

    public void Loop()
    {
      // Every run starts without a port, so the next pass creates and configures a new one.
      m_sp = null;
      string _barcode;
      Byte[] _character;
      _character = new byte[100];
      int _num;
      int _sleep;

      // The first pass does not wait. After it, each pass sleeps for whatever _sleep was last set
      // to.
      _sleep = 0;

      while (_runThread)
      {
        System.Threading.Thread.Sleep(_sleep);
        _sleep = 5000;
        try
        {
          if (m_sp == null)
          {
            m_sp = new SerialPort();
            m_sp.PortName = "COM3";
            m_sp.BaudRate = 9600;
            m_sp.Parity = Parity.None;
            m_sp.DataBits = 8;
            m_sp.StopBits = StopBits.One;
            m_sp.ParityReplace = 0x00;

            // The port is only configured here; it is opened on the next pass, after the 5-second
            // pause.
            continue;
          }

          if (!m_sp.IsOpen)
          {
            m_sp.Open();

            continue;
          }

          _barcode = String.Empty;
          // Only leaves through an exception (StopReader closes the port to cause one), so
          // _runThread is not checked while reading.
          while (true)
          {
            if (_barcode.Length == 0)
            {
              // Waits without limit for the first byte. Once digits are held, a 50 ms gap ends the
              // barcode. Example: "12" then "34" arriving 20 ms apart, followed by silence, gives
              // "1234".
              m_sp.ReadTimeout = Int32.MaxValue;
            }
            else
            {
              m_sp.ReadTimeout = 50;
            }

            try
            {
              _num = m_sp.Read(_character, 0, _character.Length);

              // Only digits are kept, so line endings or other non-digit bytes never reach the
              // event.
              String _characters = System.Text.Encoding.ASCII.GetString(_character, 0, _num);

              for (Int32 _idx = 0; _idx < _characters.Length; _idx++)
              {
                char _chr = _characters[_idx];
                if (Char.IsDigit(_chr))
                {
                  _barcode += _chr;
                }
              }

              _sleep = 0;
            }
            catch (TimeoutException)
            {
              if (_barcode.Length > 0)
              {
                try
                {
                  // The handler is copied to a local so an unsubscribe between the null check and
                  // the call cannot null it. Handler exceptions are swallowed so reading
                  // continues.
                  DataDeviceReaderNotifyEvent _event = OnDataRead;
                  if (_event != null)
                  {
                    _event(this, _barcode);
                  }
                }
                catch
                {
                }
              }

              // The timeout that ends a barcode also resets it, so the next read starts from
              // scratch with the unlimited timeout.
              _barcode = String.Empty;
            } // catch

          } // while

        }
        catch
        {
          // Any failure, including the exception caused by StopReader closing the port, leads to a
          // 30-second wait if the loop keeps running.
          _sleep = 30000;
        }
      }

      if (m_sp != null)
      {
        m_sp.Close();
      }
    }
    #endregion
  }
}
