/*
 * Carries a report run's overall status and the error messages collected along the way.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.IFS.Enums;
namespace WELVOLIA.Common.IFS.Entities
{
  public class IFSReporterResult
  {
    public IFSStatus Status
    {
      get;
      set;
    }

    public IList<String> Errors
    {
      get;
      set;
    }
  }
}
