/*
 * Importer contract that ImportManager drives: Validate, then Import, reporting what it reads
 * through ImportedReadEvent.
 */
using System;
using WELVOLIA.Common.Enums;

namespace WELVOLIA.Common.CollectionImport
{
    interface IImportCollectionFile
    {
        event ImportedReadEventHandler ImportedReadEvent;

        void Validate();

        Boolean Import();
    }
}
