// A variable of a report tool header or footer (from 005 GenericReport/ReportTool.cs).
using System;

namespace WELVOLIA.Common.GenericReport
{
  public class VariableDTO
  {
    public String Name { get; set; }
    public VariableType Type { get; set; }
    public String MetaDataOne { get; set; }
    public String MetaDataTwo { get; set; }
  } // VariableDTO
}
