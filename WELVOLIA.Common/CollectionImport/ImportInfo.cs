/*
 * Holds the inputs for one import: two file paths, a partial-collection type, already-uploaded
 * flags and a soft count id. It also exposes FileType, the file format read from general
 * parameters, which ImportManager uses to pick the importer class.
 */
using System;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;


namespace WELVOLIA.Common.CollectionImport
{
    public class ImportInfo
    {
        public string              File1            { get; set; }
        public string              File2            { get; set; }
        public Bralavia.Constants.Legacy.FileCollection.PartialCollectionType PartialType      { get; set; }

        public Boolean             File1AlreadyUploaded { get; set; }
        public Boolean             File2AlreadyUploaded { get; set; }
        public Int64               SoftCountId          { get; set; }

        public Bralavia.Constants.Legacy.ImportInfo.SoftCountImportType FileType
        {
            get
            {
                int iFormatType = 0;
                int iSoftCountType = 0;

                try
                {
                     // FileType is read again on every access: format 7 looks up "Format007.Type"
                     // in group "SoftCount". If either read throws, the exception is logged and 0
                     // is cast to the type.
                     iFormatType = GeneralParam.GetInt32("SoftCount", "Import.Format", 0);
                     iSoftCountType = GeneralParam.GetInt32("SoftCount"
                                                        , "Format" + iFormatType.ToString("000") + ".Type"
                                                        , 0);
                }
                catch (Exception ex)
                {
                    Log.Exception(ex);
                }

              return (Bralavia.Constants.Legacy.ImportInfo.SoftCountImportType) iSoftCountType;
            }
        }

    }
}
