// A variable of a report tool header or footer.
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
