/*
 * Import notification of kind Warning that carries only a message. Handlers seeing
 * ImportedType.Warning can cast to this class.
 */
using System;
using SharedDefinitions = WELVOLIA.Common.Enums.SharedDefinitions;

namespace WELVOLIA.Common.CollectionImport
{
    public class ImportedWarning: IImported
    {
        public String Warning { get; set; }

        #region IImported Members

        public SharedDefinitions.ImportedType GetImportedType()
        {
            return SharedDefinitions.ImportedType.Warning;
        }

        #endregion
    }
}
