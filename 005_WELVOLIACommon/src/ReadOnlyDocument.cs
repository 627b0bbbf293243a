using System;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Immutable name/content pair; equality is decided by GetHashCode, so it follows the hash rules
  /// below.
  /// </summary>
  public class ReadOnlyDocument : IDocument, IEquatable<IDocument>
  {
    readonly String _name;
    readonly Byte[] _content;

    public ReadOnlyDocument(String Name, Byte[] Content)
    {
      _name = Name;
      _content = Content;
    }

    public ReadOnlyDocument(String Name, System.IO.MemoryStream MemStream)
    {
      _name = Name;

      // The MemoryStream buffer may be larger than its data, so we move to the end
      // and use the position as the length of the content.
      MemStream.Seek(0, System.IO.SeekOrigin.End);

      // Position after seeking to End is the data length; GetBuffer may be longer, so only that
      // many bytes are copied.
      _content = new Byte[MemStream.Position];
      Array.Copy(MemStream.GetBuffer(), _content, _content.Length);
    }

    #region IBaseDocument Members

    public String Name
    {
      get { return _name; }
    }

    // Don't allow null content
    public Byte[] Content
    {
      get
      {
        // A null content is exposed as an empty array, so callers never see null here.
        if (_content == null)
        {
          return new Byte[0];
        }
        else
        {
          return _content;
        }
      }
    }

    #endregion

    public Boolean Equals(IDocument other)
    {
      // Defensive programming
      if (other == null)
      {
        return false;
      }
      else
      {
        // Two documents are equal only when their hashes match, which compares the content array
        // by reference, not by its bytes.
        return (this.GetHashCode() == other.GetHashCode());
      }
    }


    #region Overrides

    // Added for comparison purposes 
    public override int GetHashCode()
    {
      int hash = 17;   // A prime number
      if (_content != null)
      {
        // Array.GetHashCode is reference-based, so two copies of the same bytes usually give
        // different hashes.
        hash = hash * 31 + _content.GetHashCode();   // Yet another prime number
      }
      if (_name != null)
      {
        hash = hash * 31 + _name.GetHashCode();
      }

      return hash;
    }

    #endregion

  } // ReadOnlyDocument


}
