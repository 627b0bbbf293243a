// MeterRelationsBD: the meter relations of a terminal group in the database (ITerminalMeterGroup.MeterRelationDB);
// it stands so that ITerminalMeterGroup.cs compiles, and nothing reads a member of it, so it has none.
namespace WELVOLIA.Common
{
  public class MeterRelationsBD
  {
  } // MeterRelationsBD
}
