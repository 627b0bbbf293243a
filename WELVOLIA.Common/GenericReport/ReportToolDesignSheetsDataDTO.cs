using System.Data;

namespace WELVOLIA.Common.GenericReport
{
  /// <summary>
  /// A sheet design together with the rows loaded for it.
  /// </summary>
  public class ReportToolDesignSheetsDataDTO : ReportToolDesignSheetsDTO
  {
    public DataTable DataReport { get; set; }
  }

}
