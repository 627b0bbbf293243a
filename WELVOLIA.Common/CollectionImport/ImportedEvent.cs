/*
 * Import notification of kind Event that wraps a SoftCountDefinitions.ImportEvent value. Handlers
 * that get ImportedType.Event from GetImportedType can cast to this class.
 */
using Bralavia.Constants.Legacy;
using SharedDefinitions = WELVOLIA.Common.Enums.SharedDefinitions;


namespace WELVOLIA.Common.CollectionImport
{
    public class ImportedEvent: IImported
    {
        public SoftCountDefinitions.ImportEvent ImportEvent {  get; set; }
        
        #region IImported Members
        public SharedDefinitions.ImportedType GetImportedType()
        {
            return SharedDefinitions.ImportedType.Event;
        }
        #endregion
    }
}
