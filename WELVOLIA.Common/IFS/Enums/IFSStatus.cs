namespace WELVOLIA.Common.IFS.Enums
{
    /// <summary>
    /// Generated is 0, so an unset status reads as generated, not as an error.
    /// </summary>
    public enum IFSStatus
    {
        Generated = 0,
        Error = 1,
        NoData = 2,
        // The names IFSFileGenerator gives the file's result
        OK = Generated,
        NOK = Error
    }
}
