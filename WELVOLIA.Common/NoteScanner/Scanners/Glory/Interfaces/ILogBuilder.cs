/*
 * Accumulates log text by appending one line or a list of lines, and exposes the underlying
 * StringBuilder.
 */
using System.Collections.Generic;
using System.Text;

namespace WELVOLIA.Common.NoteScanner.Scanners.Glory.Interfaces
{
    public interface ILogBuilder
    {
        StringBuilder StringBuilder { get; }
        void AppendLine(string text);
        void Append(IList<string> lines);
    }
}
