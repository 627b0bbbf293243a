/*
 * Internal scanner contract: it raises NoteCounterReceivedEvent with scan results, and reading can
 * be paused and resumed between initialize and close.
 */
using System;

namespace WELVOLIA.Common.NoteScanner
{
  internal interface IScanner
  {
    event NoteCounterReceivedEventHandler NoteCounterReceivedEvent;

    Boolean Initialize();

    Boolean IsInitialized();

    void PauseRead();

    void ResumeRead();

    Boolean CloseConnection();
  }
}
