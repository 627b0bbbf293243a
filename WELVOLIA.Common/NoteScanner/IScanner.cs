/*
 * Internal scanner contract: initialize, pause or resume reading, reset, close; results arrive
 * through NoteCounterReceivedEvent.
 */
namespace WELVOLIA.Common.NoteScanner
{
    interface IScanner
    {
        event NoteCounterReceivedEventHandler NoteCounterReceivedEvent;
        bool Initialize();
        bool IsInitialized();
        void PauseRead();
        void ResumeRead();
        void ResetScanner();
        bool CloseConnection();
    }
}
