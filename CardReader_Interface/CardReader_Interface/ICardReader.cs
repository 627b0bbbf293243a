// The contract of the card reader plug-ins (CardReader_NNN.dll) that NFCReaderPlugIn loads at run time.
using System;

namespace CardReader_Interface
{
  public interface ICardReader
  {
    /// <summary>
    /// Opens the reader on Port; the reader calls back EventCallback (a CardReaderEvent) for each event.
    /// </summary>
    void Init(String Port, IntPtr EventCallback);
  } // ICardReader
}
