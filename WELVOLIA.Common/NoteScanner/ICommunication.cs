/*
 * Device link: initialize with untyped parameters, send and receive string commands, then close;
 * every call returns its success as a bool.
 */
namespace WELVOLIA.Common.NoteScanner
{
    public interface ICommunication
    {
        bool Initialize(object Params);
        bool IsInitialized();
        bool SendCommand(string Command);
        bool ReceiveCommand(out string Command);
        bool CloseConnection();
    }
}
