/*
 * Winner row from WinnerFactory; session and source are nullable because their columns may be
 * DBNull.
 */
namespace WELVOLIA.Common.ElectronicDrawing.Models
{
  internal class Winner
  {
    public long EntryID { get; set; }
    public long AccountID { get; set; }
    public long? PlaySessionID { get; set; }
    public long? Source { get; set; }
    public bool IsBeforeSave { get; set; }
    public bool IsToDelete { get; set; }
  }
}
