/*
 * Text-command channel contract: initialize with untyped parameters, send and receive commands as
 * strings, then close the connection.
 */
using System;

namespace WELVOLIA.Common.NoteScanner
{
  public interface ICommunication
  {
    Boolean Initialize(Object Params);

    Boolean IsInitialized();

    Boolean SendCommand(String Command);

    Boolean ReceiveCommand(out String Command);

    Boolean CloseConnection();
  }
}
