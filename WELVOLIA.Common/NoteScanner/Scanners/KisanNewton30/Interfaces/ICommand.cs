/*
 * A parameterless action run through Execute; it has the same shape as the other scanner's
 * ICommand.
 */
namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Interfaces
{
    public interface ICommand
    {
        void Execute();
    }
}
