/*
 * Holds one junket commission rule, its validity dates and the amount it yields once priced. Both
 * constructors set Id to -1, which marks an entry not yet matched to a stored rule, and stamp
 * Creation and Update with WGDB.Now.
 */
using System;

namespace WELVOLIA.Common.Junkets
{
  public class  Commission
  {
    public long Id { get;  set; }

    public CommissionType Type { get; set; }
    public decimal FixedValue { get; set; }

    public decimal VariableValue { get; set; }

    public DateTime DateFrom { get; set; }

    public DateTime DateTo { get; set; }

    public DateTime Creation { get; set; }

    public DateTime Update { get; set; }

    public decimal CommissionAmount { get; set; }

    /// <summary>
    /// Type keeps its default enum value here; use the other constructor to choose it.
    /// </summary>
    public Commission()
    {
      Id                = -1;
      FixedValue        = 0;
      VariableValue     = 0;
      Creation          = WGDB.Now;
      Update            = WGDB.Now;
    }

    public Commission(CommissionType Type)
    {
      Id                 = -1;
      this.Type          = Type;
      FixedValue         = 0;
      VariableValue      = 0;
      Creation           = WGDB.Now;
      Update             = WGDB.Now;
    }
  }
}
