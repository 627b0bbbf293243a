/*
 * Carries the progress of an import to event handlers: its current state, the total row count, the
 * rows still pending and a text message, each a plain read/write property over a private field
 * with no checks.
 */
using System;

namespace WELVOLIA.Common
{
  public class GamingTablePlaysSessionsImportEventArgs : EventArgs
  {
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

    private Int32 _row_count;
    private Int32 _pending_rows;
    private String _message;
    private Bralavia.Constants.Legacy.IMPORT_STATES _state;
  }
}
