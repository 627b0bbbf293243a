/*
 * Reads digit barcodes from a serial scanner on a separate thread and passes each complete code to
 * a callback. Init stores the callback and starts Loop. Loop creates the port on one pass, opens
 * it on a later pass, and then reads bursts of bytes. A read timeout after data has arrived marks
 * the end of one barcode. Any error other than a read timeout causes a 30-second pause before the
 * next attempt.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.IO.Ports;
  using System.Text;
  using System.Threading;

  class BarcodeReader
  {
    public delegate void BarcodeRead(String Barcode);

    private SerialPort m_sp;
    private BarcodeRead m_handler;


    public void Init(BarcodeRead Handler)
    {
      Thread _th;

      m_handler = Handler;

      // The thread is left in its default foreground state and no reference to it is kept, so Loop
      // runs on its own for the life of the process.
      _th = new Thread(Loop);
      _th.Start();

    } // Init

    public void Loop()
    {
      m_sp = null;

      String _barcode;
      Byte[] _buffer = new Byte[100];
      Int32 _num_bytes;
      Int32 _delay;

      _delay = 0;

      while (true)
      {
        System.Threading.Thread.Sleep(_delay);
        // Only the first pass runs at once, so creating and opening the port happen about 5
        // seconds apart.
        _delay = 5000;

        try
        {
          if (m_sp == null)
          {
            m_sp = new SerialPort("COM3", 9600, Parity.None, 8, StopBits.One);
            m_sp.ParityReplace = 0x00;
            // The port is created but not opened here; continue returns to the sleep, and Open
            // happens on the next pass.
            continue;
          }
          if (!m_sp.IsOpen)
          {
            m_sp.Open();

            continue;
          }

          _barcode = String.Empty;

          while (true)
          {
            m_sp.ReadTimeout = _barcode.Length == 0 ? Int32.MaxValue : 50;  // Wait forever for the first byte. Otherwise wait 50 ms for following bytes...
            try
            {
              _num_bytes = m_sp.Read(_buffer, 0, _buffer.Length);

              String _s;
              _s = Encoding.ASCII.GetString(_buffer, 0, _num_bytes);
              for (Int32 _idx = 0; _idx < _s.Length; _idx++)
              {
                Char _c = _s[_idx];
                // Non-digit bytes are dropped, so "0123\r\n" adds "0123" to the code.
                if (Char.IsDigit(_c))
                {
                  _barcode += _c;
                }
              }
              _delay = 0;
            }
            catch (TimeoutException)
            {
              // A timeout with digits collected means the scanner went quiet for 50 ms, so those
              // digits form one barcode; a timeout with none only restarts the wait.
              if (_barcode.Length > 0)
              {
                try
                {
                  BarcodeRead _handler;
                  // The handler is copied to a local so the null check and the call use the same
                  // delegate, and its exceptions are swallowed so a failing callback does not stop
                  // reading.
                  _handler = m_handler;
                  if (_handler != null)
                  {
                    _handler(_barcode);
                  }
                }
                catch { }
              }
              _barcode = String.Empty;
            }
          }
        }
        catch
        {
          _delay = 30000; // In case of error, wait 30 second for retry
        }
      }
    } // Loop
  }
}
