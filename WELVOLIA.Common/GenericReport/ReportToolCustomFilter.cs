using System.Data.SqlClient;

namespace WELVOLIA.Common.GenericReport
{
  /// <summary>
  /// Report Tool Custom Filter 
  /// </summary>
  public class ReportToolCustomFilter : ReportToolDesignFilterDTO
  {
    /// <summary>
    /// Parameters that GetParameterValue searches by exact name.
    /// </summary>
    public SqlParameter[] dbParameters { get; set; }
  }

}
