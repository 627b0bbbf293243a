using System;
using System.Collections.Generic;
using WELVOLIA.Common.Entrances.Enums;
using WELVOLIA.Common.Utilities;
using WELVOLIA.Common.Utilities.Attributes.Enums;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
  /// <summary>
  /// Represent a entity BarredList.
  /// </summary>
  public class BarredList
  {
    #region Propierties

    /// <summary>
    /// Property represent to ColumnName = "Número de referencia" for Excel's cell = "C2", IsPrimaryKey = false.
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_BARRED_REFERENCE", "blkf_reference")]
    public String BarredReference { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Nombre" for Excel's cell = "D2", IsPrimaryKey = true.
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_FIRST_NAME", "blkf_name")]
    public String FirstName { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Segundo nombre" for Excel's cell = "E2", IsPrimaryKey = false.
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_MIDDLE_INITIAL", "blkf_middle_name")]
    public String MiddleInitial { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Primer apellido" for Excel's cell = "F2", IsPrimaryKey = true.
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_LAST_NAME", "blkf_lastname_1")]
    public String LastName { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Segundo apellido" for Excel's cell = "G2", IsPrimaryKey = false.
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_LASTNAME2", "blkf_lastname_2")]
    public String LastName2 { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Tipo de Documento" for Excel's cell = "H2"
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_TYPE", "blkf_document_type")]
    public Nullable<Int16> DocumentType { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Número de Documento" for Excel's cell= "I2"
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER", "blkf_document")]
    public String DocumentNumber { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Dirección" for Excel's cell= "J2"
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_ADDRESS", "blkf_address")]
    public String Address { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Ciudad" for Excel's cell= "K2"
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_CITY", "blkf_city")]
    public String City { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Provincia, Región, Delegacion" for Excel's cell= "M2"
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_STATE", "blkf_state")]
    public String State { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Codigo postal" for Excel's cell= "N2"
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_ZIP", "blkf_zip")]
    public String Zip { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Fecha de nacimiento" for Excel's cell= "O2"
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_BIRTH_DATE", "blkf_birth_date")]
    public Nullable<DateTime> BirthDate { get; set; }

    /// <summary>
    /// Property represent to ColumnName = "Género" for Excel's cell= "P2"
    /// </summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_GENDER", "blkf_gender")]
    public String Gender { get; set; }

    ///<summary>
    ///Property represent to ColumnName = "Fecha inicio exclusión" for Excel's cell= "Q2"
    ///</summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_START_DATE", "bklf_exclusion_date")]
    public Nullable<DateTime> ExclusionStartDate { get; set; }

    ///<summary>
    ///Property represent to ColumnName = "Fecha fin exclusión" for Excel's cell= "R2"
    ///</summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_END_DATE", "blkf_exclusion_date_end")]
    public Nullable<DateTime> ExclusionEndDate { get; set; }

    ///<summary>
    ///Property represent to ColumnName = "Tipo de exclusión" for Excel's cell= "S2"
    ///</summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_BAR_TYPE", "bklf_reason_type")]
    public ENUM_BLACKLIST_REASON BarType { get; set; }

    ///<summary>
    ///Property represent to ColumnName = "Motivo exclusión" for Excel's cell= "T2"
    ///</summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_REASON_EXCLUSION", "bklf_reason_description")]
    public String ReasonDescription { get; set; }

    ///<summary>
    ///Property represent to ColumnName = "Duracion" for Excel's cell= "U2"
    ///</summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DURATION", "bklf_exclusion_duration")]
    public Nullable<Int32> DurationExclution { get; set; }

    ///<summary>
    ///Property represent the action for this barred
    ///</summary>
    [DescriptionResource("STR_FRM_BLACKLIST_IMPORT_ACTION")]
    public ActionExtendImport Action { get; set; } 

    #endregion

    #region Public

    /// <summary>
    /// Set additional values
    /// </summary>
    internal void Set()
    {
      // A null description becomes an empty string so later code does not have to handle null.
      if (String.IsNullOrEmpty(ReasonDescription))
        ReasonDescription = String.Empty;

      // The duration is derived only when it was not supplied and both dates exist, for example 1
      // March to 31 March gives 30 days; a partial day is dropped.
      if (DurationExclution == null && ExclusionEndDate != null && ExclusionStartDate != null)
        DurationExclution = ExclusionEndDate.Value.Subtract(ExclusionStartDate.Value).Days;
    }

    /// <summary>
    /// Set value in a Proterti of Bareed list, with that use reflexion only is necesary send name of propierty in database. 
    /// </summary>
    /// <param name="propertyName"></param>
    /// <param name="propertyValue"></param>
    internal void Set(string propertyName, Object propertyValue)
    {
      // The name given is the database column from DescriptionResource, for example blkf_name, not
      // the C# property name.
      ObjectHelper.SetProperty<BarredList>(this, propertyName, propertyValue);
    }

    /// <summary>
    /// Return the name of property of BarredList if the parameter propertyDescription is valid.
    /// </summary>
    /// <param name="propertyDescription"></param>
    /// <returns></returns>
    internal string GetPropertyName(string propertyDescription)
    {
      return ObjectHelper.GetPropertyName<BarredList>(this, propertyDescription);
    }

    /// <summary>
    /// Return a list of fields of the BarredList.
    /// </summary>
    /// <returns></returns>
    internal IList<DataBaseFieldResource> GetFields()
    {
      return ObjectHelper.GetFields<BarredList>(this);
    }

    /// <summary>
    /// Return true if the value is null o semantic error.
    /// </summary>
    /// <param name="propertyDescription"></param>
    /// <returns></returns>
    internal bool IsNullOrInvalid(string propertyDescription)
    {
      DataBaseFieldResource field = ObjectHelper.GetField<BarredList>(this, propertyDescription);

      // A field that cannot be resolved counts as invalid, just as a null value does.
      if (field == null || field.ObjectValue == null)
        return true;

      // For text fields an empty string counts as missing, the same as null.
      if (field.DataType == typeof(String) && String.IsNullOrEmpty((String)field.ObjectValue))
        return true;

      // Negative enum values are treated as invalid, so a value below zero marks a missing or
      // unparsed selection.
      if (field.DataType.IsEnum && (int)field.ObjectValue < 0)
        return true;

      return false;
    }

    #endregion
  }

  /// <summary>
  /// Generic representing of BarredList result process
  /// Typically used for BarredList import extended
  /// </summary>
  /// <typeparam name="T"></typeparam>
  public class BarredListResult<T>
  {
    /// <summary>
    /// Result representing of BarredList import
    /// </summary>
    public T Result { get; set; }

    /// <summary>
    /// Indicates if result was success or not
    /// </summary>
    public bool Success { get; set; }
  }
}
