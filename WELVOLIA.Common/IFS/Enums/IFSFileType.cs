/*
 * Two kinds of IFS file, numbered from one, passed to IIFSRepository.SaveActivity when a
 * generation is recorded.
 */
namespace WELVOLIA.Common.IFS.Enums
{
    public enum IFSFileType
    {
        IFSInvoices = 1,
        IFSCharges = 2
    }
}
