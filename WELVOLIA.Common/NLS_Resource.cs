/*
 * Holds the state of one NLS XML resource as plain auto-properties with no validation or logic, so
 * every value, including null strings or null hash arrays, is kept exactly as assigned. The
 * xml_nls_extension constant gives the ".xml" file suffix.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Data.SqlClient;
  using Bralavia.Database;
  using Bralavia.Logger;
  using Bralavia.Enums;

  public class NLS_Resource
  {
    #region Constants

    public const String xml_nls_extension = ".xml";

    #endregion

    #region Properties
   
    public RESOURCE_NLS_ID resource_type_id { get; set; }
    public Int64 resource_id { get; set; }
    public String xml_nls_cached { get; set; }
    public Int32 xml_nls_length { get; set; }
    public Boolean xml_nls_has_changes { get; set; }
    public Boolean xml_nls_deleted { get; set; }
    public Int32 xml_nls_id { get; set; }
    public XMLApp xml_app_id { get; set; }
    public LanguageIdentifier xml_lang_id { get; set; }
    public Byte[] xml_current_hash { get; set; }
    public Byte[] xml_calculated_hash { get; set; }

    #endregion
  }

}
