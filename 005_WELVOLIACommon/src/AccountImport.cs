/*
 * Event argument types that carry import progress to subscribers: a total row count, the rows
 * still pending, a text message and a stage value. The two classes match field for field and
 * differ only in which state enum they use.
 */
namespace WELVOLIA.Common
{
  public class AccountImportEventArgs : System.EventArgs
  {
    private int _row_count;
    public int Row_count
    {
      get { return _row_count; }
      set { _row_count = value; }
    }

    private int _pending_rows;
    public int Pending_rows
    {
      get { return _pending_rows; }
      set { _pending_rows = value; }
    }

    private string _message;
    public string Message
    {
      get { return _message; }
      set { _message = value; }
    }

    /// <summary>
    /// The stage comes from the AccountsImport enum here, while the points variant below uses
    /// AccountImportPoints.IMPORT_STATES.
    /// </summary>
    private AccountsImport.IMPORT_STATES _state;
    public AccountsImport.IMPORT_STATES State
    {
      get { return _state; }
      set { _state = value; }
    }
  }

  public class AccountPointsImportEventArgs : System.EventArgs
  {
    private int _row_count;
    public int Row_count
    {
      get { return _row_count; }
      set { _row_count = value; }
    }

    private int _pending_rows;
    public int Pending_rows
    {
      get { return _pending_rows; }
      set { _pending_rows = value; }
    }

    private string _message;
    public string Message
    {
      get { return _message; }
      set { _message = value; }
    }

    private AccountImportPoints.IMPORT_STATES _state;
    public AccountImportPoints.IMPORT_STATES State
    {
      get { return _state; }
      set { _state = value; }
    }
  }
}
