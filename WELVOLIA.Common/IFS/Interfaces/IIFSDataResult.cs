namespace WELVOLIA.Common.IFS.Interfaces
{
    /// <summary>
    /// Interface used by all IFS responses
    /// </summary>
    public interface IIFSDataResult
    {
        /// <summary>
        /// The result message in csv format. It prints the objet and its children.
        /// </summary>
        /// <returns>Csv format data</returns>
        string ToCSV();
    }
}
