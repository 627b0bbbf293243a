/*
 * Exposes a StringBuilder and appends log text to it one line or a whole list at a time.
 */
using System.Collections.Generic;
using System.Text;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Interfaces
{
    public interface ILogBuilder
    {
        StringBuilder StringBuilder { get; }
        void AppendLine(string text);
        void Append(IList<string> lines);
    }
}
