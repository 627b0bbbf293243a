/*
 * Import notification of kind Error that carries a message and a line number. Handlers that see
 * ImportedType.Error can cast to this class.
 */
using System;
using SharedDefinitions = WELVOLIA.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.CollectionImport
{
    public class ImportedError: IImported
    {
        public String Error {  get; set; }
        public Int64 Line { get; set; }
       
        #region IImported Members

        public SharedDefinitions.ImportedType GetImportedType()
        {
            return SharedDefinitions.ImportedType.Error;
        }

        #endregion
    }
}
