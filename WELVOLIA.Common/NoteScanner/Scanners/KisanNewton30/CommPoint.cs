/*
 * An ICommPoint implementation whose only member is a parameterless constructor with an empty
 * body.
 */
using System.Windows.Forms;
using COMMPOINTLib;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Services;
using WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30.Interfaces;

namespace WELVOLIA.Common.NoteScanner.Scanners.KisanNewton30
{
  public class CommPoint : ICommPoint
  {
    public CommPoint() : base()
    { }
  }
}
