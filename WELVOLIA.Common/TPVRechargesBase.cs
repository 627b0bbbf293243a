namespace WELVOLIA.Common
{
  using System;

  public class TPVRechargesBase : ClassBase
  {
    #region Properties

    /// <summary>
    /// Returns if the TPV board is enabled or not 
    /// </summary>
    public static Boolean Enabled
    {
      get
      {
        // Read on every access; defaults to false when the parameter is missing.
        return GeneralParam.GetBoolean("Cashier", "TPV.Enabled", false);
      } // get
    } //Enabled
    #endregion Properties
  }
}
