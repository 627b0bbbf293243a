/*
 * Holds one column's display settings (width, two headers, alignment, mapping name, report column,
 * name, grid data type) as a mutable value type, filled in one constructor call.
 */
using System;

namespace WELVOLIA.Common
{

  public struct ColumnSettings
  {
    public int Width;
    public String Header0;
    public String Header1;
    public String MappingName;
    public ColumnAlign Alignment;
    public ReportColumn Column;
    public String Name;
    public int GridColDataType;

    /// <summary>
    /// Alignment comes before MappingName here, unlike the field order; GridColDataType is 8 when
    /// omitted.
    /// </summary>
    public ColumnSettings(Int32 Width, String Header0, String Header1, ColumnAlign Alignment, String MappingName, ReportColumn Column, String Name, int GridColDataType = 8)
    {
      this.Width = Width;
      this.Header0 = Header0;
      this.Header1 = Header1;
      this.MappingName = MappingName;
      this.Alignment = Alignment;
      this.Column = Column;
      this.Name = Name;
      this.GridColDataType = GridColDataType;
    }
  }
}
