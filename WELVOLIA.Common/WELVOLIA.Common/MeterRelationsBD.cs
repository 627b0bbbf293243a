// MeterRelationsBD: the meter relations of a terminal group in the database (ITerminalMeterGroup.MeterRelationDB);
// ITerminalMeterGroup names it and nothing reads a member of it, so it has none.
namespace WELVOLIA.Common
{
  public class MeterRelationsBD
  {
  } // MeterRelationsBD
}
