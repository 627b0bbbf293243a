/*
 * Holds a boolean date-check flag and a list of feature names that AddFeature fills without
 * duplicates.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;


// Class to manage the license parameters
namespace Bralavia.CommonExtended
{
  public class LicenseParameters
  {
    private Boolean m_check_only_valid_date;
    private List<String> m_features;

    public Boolean CheckOnlyValidDate
    {
      get { return m_check_only_valid_date; }
      set { m_check_only_valid_date = value; }
    }

    public List<String> Features
    {
      get { return m_features; }
      set { m_features = value; }
    }

    /// <summary>
    /// Starts with the flag off and an empty list, so Features isn't null until a caller assigns
    /// it.
    /// </summary>
    public LicenseParameters()
    {
      m_check_only_valid_date = false;
      m_features = new List<string>();
    }

    /// <summary>
    /// Add a new feature  
    /// </summary>
    /// <param name="StrFeature"></param>
    public void AddFeature(String StrFeature)
    {
      // Duplicates are found with case-sensitive string equality, so Alpha and alpha are both
      // added.
      if (!m_features.Contains(StrFeature))
      {
        m_features.Add(StrFeature);
      }
    }
  }
}
