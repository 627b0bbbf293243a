using System;
using System.Collections.Generic;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Utilities;
using WELVOLIA.Common.Utilities.Attributes.Enums;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Holds one row of the imported list. Each DescriptionResource attribute links a property to a
  /// header resource string and, where one is given, a database column.
  /// </summary>
  public class BarredList
  {
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_BARRED_REFERENCE", "blkf_reference")]
    public String BarredReference { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_FIRST_NAME", "blkf_name")]
    public String FirstName { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_MIDDLE_INITIAL", "blkf_middle_name")]
    public String MiddleInitial { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_LAST_NAME", "blkf_lastname_1")]
    public String LastName { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_LASTNAME2", "blkf_lastname_2")]
    public String LastName2 { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_TYPE", "blkf_document_type")]
    public Int16? DocumentType { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER", "blkf_document")]
    public String DocumentNumber { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_ADDRESS", "blkf_address")]
    public String Address { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_CITY", "blkf_city")]
    public String City { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_STATE", "blkf_state")]
    public String State { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_ZIP", "blkf_zip")]
    public String Zip { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_BIRTH_DATE", "blkf_birth_date")]
    public DateTime? BirthDate { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_GENDER", "blkf_gender")]
    public String Gender { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_START_DATE", "bklf_exclusion_date")]
    public DateTime? ExclusionStartDate { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_END_DATE", "blkf_exclusion_date_end")]
    public DateTime? ExclusionEndDate { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_BAR_TYPE", "bklf_reason_type")]
    public ENUM_BLACKLIST_REASON BarType { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_REASON_EXCLUSION", "bklf_reason_description")]
    public String ReasonDescription { get; set; }
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DURATION", "bklf_exclusion_duration")]
    public Int32? DurationExclution { get; set; }
    /// <summary>
    /// This attribute names no database column, unlike the other properties.
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_ACTION")]
    public ActionExtendImport Action { get; set; }

    /// <summary>
    /// Calculates duration of exclusion if end and start date exists and the duration is empty
    /// </summary>
    internal void Set()
    {
      // ReasonDescription is never left null after this call; an empty or missing value becomes an
      // empty string.
      if (string.IsNullOrEmpty(this.ReasonDescription))
      {
        this.ReasonDescription = string.Empty;
      }
      // A duration read from the file is kept as is; it is only calculated when missing.
      if (! this.DurationExclution.HasValue)
      {
        if (this.ExclusionEndDate.HasValue && this.ExclusionStartDate.HasValue)
        {
          DateTime end = this.ExclusionEndDate.Value;
          // Counts whole days, so 1 Jan to 31 Jan gives 30. An end date before the start date
          // gives a negative number.
          this.DurationExclution = end.Subtract(this.ExclusionStartDate.Value).Days;
        }
      }
    }
    /// <summary>
    /// Set value to property
    /// </summary>
    /// <param name="propertyName">name of the property</param>
    /// <param name="propertyValue">value to set</param>
    internal void Set(string propertyName, object propertyValue)
    {
      ObjectHelper.SetProperty<BarredList>(this, propertyName, propertyValue);
    }
    /// <summary>
    /// Get Proprerty name according to the description
    /// </summary>
    /// <param name="propertyDescription">name not nullable column db</param>
    /// <returns>return property name according to column name db</returns>
    internal String GetPropertyName(String propertyDescription)
    {
      return ObjectHelper.GetPropertyName<BarredList>(this, propertyDescription);
    }

    /// <summary>
    /// Return the fields not nullable
    /// </summary>
    /// <returns>list of fields</returns>
    internal IList<DataBaseFieldResource> GetFields()
    {
      return ObjectHelper.GetFields<BarredList>(this);
    }
    /// <summary>
    /// Checks whether the value of a field is missing, empty or a negative enum value
    /// </summary>
    /// <param name="propertyDescription">description of the field</param>
    /// <returns>true if the value is null or invalid</returns>
    internal Boolean IsNullOrInvalid(String propertyDescription)
    {
      DataBaseFieldResource source = ObjectHelper.GetField<BarredList>(this, propertyDescription);
      if (source == null || source.ObjectValue == null)
      {
        return true;
      }
      else if (source.DataType == typeof(String) && string.IsNullOrEmpty((string)source.ObjectValue))
      {
        return true;
      }
      else if (source.DataType.IsEnum && (int)source.ObjectValue < 0)
      {
        return true;
      }
      return false;
    }
    /// <summary>
    /// Compare two object BarredList
    /// <para> by name, last name, document type, document number, barred reference and type</para>
    /// </summary>
    /// <param name="obj">object to compare</param>
    /// <returns>succes if all matches</returns>
    public override bool Equals(object obj)
    {
      if (obj == null)
      {
        return false;
      }
      if (this == obj)
      {
        return true;
      }
      if (! obj.GetType().Equals(this.GetType()) )
      {
        return false;
      }
      // Only names, document, reference and bar type are compared. Birth date, address and
      // exclusion dates do not affect equality.
      if (this.FirstName == ((BarredList)obj).FirstName && this.LastName == ((BarredList)obj).LastName)
      {
        if (this.DocumentType == ((BarredList)obj).DocumentType 
          && this.DocumentNumber == ((BarredList)obj).DocumentNumber 
          && this.BarredReference == ((BarredList)obj).BarredReference
          && this.BarType == ((BarredList)obj).BarType)
        {
          return true;
        }
      }
      return false;
    }
  }
}
