/*
 * Carries progress for an import as event data: a state from the shared legacy constants, a row
 * count, a count of rows still pending and a text message. All four are plain read-write
 * properties with no checks.
 */
using System;

namespace WELVOLIA.Common
{
    public class EGMImportEventArgs : EventArgs
    {
        private int _row_count;
        private int _pending_rows;
        private string _message;
        private Bralavia.Constants.Legacy.IMPORT_STATES _state;

        public Bralavia.Constants.Legacy.IMPORT_STATES State
        {
            get { return _state; }
            set { _state = value; }
        }

        public Int32 Row_count
        {
            get { return _row_count; }
            set { _row_count = value; }
        }

        public Int32 Pending_rows
        {
            get { return _pending_rows; }
            set { _pending_rows = value; }
        }

        public String Message
        {
            get { return _message; }
            set { _message = value; }
        }
    }
}
