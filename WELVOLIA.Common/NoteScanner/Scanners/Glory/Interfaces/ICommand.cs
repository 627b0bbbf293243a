/*
 * A single action object, run through Execute with no arguments and no result.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces
{
    public interface ICommand
    {
        void Execute();
    }
}
