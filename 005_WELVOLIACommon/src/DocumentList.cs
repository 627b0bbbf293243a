using System.Collections.Generic;
using System.IO.Compression;
using WELVOLIA.Common;

namespace WELVOLIA.Common
{
  /// <summary>
  /// List collection with helper methods
  /// </summary>  
  public class DocumentList : List<IDocument>
  {
    #region Enums

    /// <summary>
    /// Enumerates XML compression methods
    /// </summary>
    protected enum CompressionMethod
    {
      /// <summary>
      /// No compression: the XML is kept as plain text.
      /// </summary>
      None,
      /// <summary>
      /// The XML is compressed with the Deflate algorithm.
      /// </summary>
      Deflate,
    }

    #endregion // Enums
  }
}
