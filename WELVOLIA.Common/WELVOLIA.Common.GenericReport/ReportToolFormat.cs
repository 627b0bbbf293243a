// Width, alignment and data type of a report tool column.
using System;

namespace WELVOLIA.Common.GenericReport
{
  public class ReportToolFormat
  {
    public Int32 Width { get; set; }
    public ReportToolFormatAlignment Alignment { get; set; }
    public ReportToolFormatType DataType { get; set; }
  } // ReportToolFormat
}
