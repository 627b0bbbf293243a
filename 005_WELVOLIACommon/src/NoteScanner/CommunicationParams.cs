/*
 * Carries the acknowledgement timeout and maximum message size for a communication layer.
 */
using System.IO.Ports;
using System.Net.Sockets;

namespace WELVOLIA.Common.NoteScanner
{
  public class CommunicationParams
  {
    public int ACK_TIMEOUT;
    public int MAX_SIZE;
  }
}
