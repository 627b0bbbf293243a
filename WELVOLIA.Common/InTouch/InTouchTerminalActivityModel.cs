/*
 * Holds one terminal's activity row (id, name, server, traffic, last activity) and strips square
 * brackets from the name on every assignment, including through the full constructor.
 */
using System;
using System.Linq;

namespace WELVOLIA.Common.InTouch
{
    public class InTouchTerminalActivityModel
    {
        private String m_terminal_name;

        public Int32 TerminalId { get; set; }

        public String TerminalName
        {
            get { return m_terminal_name; }
            set
            {
                m_terminal_name = value;
                // The setter needs a non-null value, because Contains is called on it; "[T-01]" is
                // stored as "T-01".
                if (value.Contains("[") || value.Contains("]")) {
                    m_terminal_name = FormatTerminalName(value);
                }
            }
        }

        public String ServerName { get; set; }

        public Decimal Traffic { get; set; }

        public DateTime LastActivity { get; set; }

        public InTouchTerminalActivityModel()
        {

        }

        public InTouchTerminalActivityModel(Int32 TerminalId, String TerminalName, String ServerName, Decimal Traffic, DateTime LastActivity) 
        {
            this.TerminalId = TerminalId;
            this.TerminalName = TerminalName;
            this.ServerName = ServerName;
            this.Traffic = Traffic;
            this.LastActivity = LastActivity;
        }

        private String FormatTerminalName(String TerminalName)
        {
            // Removes every bracket wherever it appears, e.g. "A[1]B" becomes "A1B".
            return TerminalName.Replace("[", string.Empty).Replace("]", string.Empty);
        }


    }
}
