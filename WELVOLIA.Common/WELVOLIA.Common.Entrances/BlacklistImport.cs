// BlacklistImport: the spreadsheet blacklist importer BarredListService runs (ImportFromExcel with the
// "Excel" and "SAT" layouts) into blacklist_file_imported. Its columns are keyed by the header names
// ImportFromExcel looks up in the tax authority (SAT) layout.
using System;
using System.Data;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common.Entrances
{
  public class BlacklistImport : ImportFromExcel
  {
    public BlacklistImport(String LogFile)
      : base(LogFile)
    {
    } // BlacklistImport

    public override String TableName
    {
      get { return "blacklist_file_imported"; }
    } // TableName

    public override ENUM_BLACKLIST_ORIGIN Origin
    {
      get { return ENUM_BLACKLIST_ORIGIN.Excel; }
    } // Origin

    public override ColumnDictionary ColumnMatches
    {
      get
      {
        // A new dictionary on each read: ImportFromExcel adds the sheet column to the aliases it uses.
        return new ColumnDictionary()
        {
          { "NOMBRE", new ColumnDefinition() { ColumnName = "blkf_name", Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_NAME"), ColumnType = SqlDbType.NVarChar, Required = false, MaxLength = 50 } },
          { "SEGUNDO NOMBRE", new ColumnDefinition() { ColumnName = "blkf_middle_name", Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_MIDDLENAME"), ColumnType = SqlDbType.NVarChar, Required = false, MaxLength = 50 } },
          { "APELLIDO 1", new ColumnDefinition() { ColumnName = "blkf_lastname_1", Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME1"), ColumnType = SqlDbType.NVarChar, Required = false, MaxLength = 50 } },
          { "APELLIDO 2", new ColumnDefinition() { ColumnName = "blkf_lastname_2", Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_LASTNAME2"), ColumnType = SqlDbType.NVarChar, Required = false, MaxLength = 50 } },
          { "NÚMERO DE DOCUMENTO", new ColumnDefinition() { ColumnName = "blkf_document", Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_DOCUMENT_NUMBER"), ColumnType = SqlDbType.NVarChar, Required = true, MaxLength = 20 } },
          { "FECHA DE EXCLUSIÓN", new ColumnDefinition() { ColumnName = "bklf_exclusion_date", Alias = Resource.String("STR_FRM_BLACKLIST_IMPORT_EXCLUSION_DATE"), ColumnType = SqlDbType.DateTime, Required = true } }
        };
      }
    } // ColumnMatches
  } // BlacklistImport
}
