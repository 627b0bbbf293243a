namespace WELVOLIA.Common
{
  public class TPVRechargesBase : ClassBase
  {
    /// <summary>
    /// Tells whether TPV card recharges are enabled by GP.
    /// </summary>
    public static bool Enabled
    {
      // Read from GeneralParam on every access, so a change takes effect without a restart. It
      // defaults to false when the parameter is absent.
      get { return GeneralParam.GetBoolean("Cashier", "TPV.Enabled", false); }
    }

    public TPVRechargesBase() { }

    /// <summary>
    /// The numeric values are stored in TR_STATUS, so they must not be renumbered.
    /// </summary>
    public enum TPVRechargesStatus
    {
      Realized = 0,
      Canceled = 1
    }
  }
}
