/*
 * Contract for commands that can write themselves to XML and restore themselves from it.
 */
namespace WELVOLIA.Common.SmibRemoteControl
{
    public interface IRemoteSessionControlCommand
    {
        string ToXml();
        void LoadXml(string xmlData);
    }
}
