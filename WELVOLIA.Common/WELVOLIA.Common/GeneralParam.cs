using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  // The part of GeneralParam that holds the local payment system and venue
  // copies of the parameters, filled by GeneralParamDictionaryFactory and read by GeneralParamService.
  public static partial class GeneralParam
  {
    // One GENERAL_PARAMS row: group key, subject key and value.
    public class GP
    {
      public String GP_GROUP_KEY { get; set; }
      public String GP_SUBJECT_KEY { get; set; }
      public String GP_KEY_VALUE { get; set; }
    } // GP

    // The rows of the local payment system database, keyed "Group.Subject".
    public static Dictionary<String, GP> m_params_LPS = new Dictionary<String, GP>();

    // The rows of this venue ("Vnnnn\Group"), keyed "Group.Subject" without the venue prefix.
    public static GeneralParamDictionary m_params_venue = new GeneralParamDictionary();
  } // GeneralParam
}
