/*
 * Plain data classes with no behaviour of their own. They describe how a barred-list import file
 * is read: file-level format settings, per-field column mappings with optional splitting,
 * defaults, date formats and value translations, plus a record describing a list file type.
 */
using System;
using System.Collections.Generic;

namespace WELVOLIA.Common
{
  public class BarredListXmlMapping
  {
    public FileList FileList { get; set; }
    public List<FieldItem> FieldItems { get; set; }
  }

  public class FileList
  {
    public String Extension { get; set; }
    public String Separator { get; set; }
    public Int32 FirstPositionData { get; set; }
    public Boolean BarTypeConcatReason { get; set; }
    public Boolean DeleteAllBeforeImport { get; set; }
  }

  public class FieldItem
  {
    public String Name { get; set; }
    public Int32 Column { get; set; }
    public Boolean Splitted { get; set; }
    public Int32 SplitPosition { get; set; }
    public String DefaultValue { get; set; }
    public String InputDateFormat { get; set; }
    /// <summary>
    /// Each entry pairs an external text value with the integer stored in its place.
    /// </summary>
    public List<MatchValue> MatchValues { get; set; }
  }

  public class MatchValue
  {
    public String ExternalValue { get; set; }
    public Int32 BralaviaValue { get; set; }
  }

  public class BlackListFileType
  {
    public Int32 Id { get; set; }
    public String Name { get; set; }
    public String Description { get; set; }
    public Boolean EntranceAllowed { get; set; }
    public Int32? ListSystem { get; set; }
    public Int32? ListType { get; set; }
    public String DocType { get; set; }
    public String XmlTemplate { get; set; }
    public String FileIdentifier { get; set; }
  }
}
