// Stand-in for the vendor's note-scanner device control (COMMPOINTLib, the COM types of CommPoint.ocx).
// It holds only what the code names: the control's interface, which the KisanNewton30 scanner
// implements without calling any member of it.
namespace COMMPOINTLib
{
  /// <summary>
  /// The device control's interface.
  /// </summary>
  public interface ICommPoint
  {
  } // ICommPoint
}
