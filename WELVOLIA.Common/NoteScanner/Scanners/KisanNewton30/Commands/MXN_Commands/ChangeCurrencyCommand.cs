/*
 * Wraps a CommPointContext in a Command subclass with no Execute override of its own, so all
 * behavior comes from the base Command.
 */
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Constants;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Enums;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Commands.MXN_Commands
{
    public class ChangeCurrencyCommand : Command
    {
        public ChangeCurrencyCommand(CommPointContext context)
            : base(context)
        {
        }
    }
}
