/*
 * Holds the options the report configuration service uses to build its query: profile, feature
 * modes and two flags.
 */
using System;
using System.Collections.Generic;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.GenericReport
{
  public class ConstructorRequest
  {
    public Int32 ProfileID { get; set; }
    public List<ENUM_FEATURES> ModeType { get; set; }
    public Boolean ShowAll { get; set; }
    public Boolean OnlyReportsMailing { get; set; }

  }
}
