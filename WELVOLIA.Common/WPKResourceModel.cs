/*
 * Holds one resource package: its identity, metadata and content bytes in a MemoryStream. The
 * length, a byte copy, a SHA-1 hash and the file names are all derived anew each time those
 * properties are read.
 */
using System;
using System.IO;
using System.Security.Cryptography;

namespace WELVOLIA.Common
{
  public class WPKResourceModel
  {
    #region Constants
    /// <summary>
    /// Appended to the name without its extension to form ResourceName.
    /// </summary>
    public const string SELLEVAN_WPK_RESOURCE_SUFIX = "_PACKAGE";
    #endregion

    #region Properties
    public Int32 Id { get; set; }
    public string Name { get; set; }
    public long ResourceId { get; set; }
    public string Extension { get; set; }
    public string Signature { get; set; }
    public string Version { get; set; }
    public MemoryStream ResourceData { get; set; }
    public DateTime LastUpdate { get; set; }
    public DateTime DeployDate { get; set; }
    public int Length
    {
      get
      {
        return this.GetLength();
      }
    }
    public byte[] Data
    {
      get
      {
        return this.GetData();
      }
    }
    public byte[] Hash
    {
      get
      {
        return this.GetHash();
      }
    }
    public string ResourceName
    {
      get
      {
        return this.GetResourceFileName();
      }
    }
    public string FileName
    {
      get
      {
        return this.GetFileName();
      }
    }
    #endregion

    #region Constructors
    public WPKResourceModel()
    {
    }

    public WPKResourceModel(Int32 Id, string Name, long ResourceId, string Extension, string Signature, string Version, MemoryStream ResourceData)
    {
      this.Id = Id;
      this.Name = Name;
      this.ResourceId = ResourceId;
      this.ResourceData = ResourceData;
      this.Extension = Extension;
      this.Signature = Signature;
      this.Version = Version;
    }
    #endregion

    #region Private Methods
    private byte[] GetData()
    {
      if (this.ResourceData == null)
      {
        return null;
      }

      // ToArray copies the whole buffer regardless of the stream position, so each read of Data
      // allocates a new array.
      return this.ResourceData.ToArray();
    }

    private byte[] GetHash()
    {
      if (this.ResourceData == null)
      {
        return null;
      }

      // The hash is SHA-1 over a fresh copy of the content; it is null when there is no stream.
      using (SHA1 _sha1 = SHA1.Create())
      {
        return _sha1.ComputeHash(this.GetData());
      }
    }

    private int GetLength()
    {
      if (this.ResourceData != null)
      {
        return (int)this.ResourceData.Length;
      }

      return 0;
    }

    private string GetFileName()
    {
      // For example, Name 'logo' and Extension '.png' give 'logo.png'; the dot has to come from
      // Extension.
      return String.Format("{0}{1}", this.Name, this.Extension);
    }

    private string GetResourceFileName()
    {
      // Drops any directory and extension from Name and appends _PACKAGE, so 'img/logo.png' gives
      // 'logo_PACKAGE'.
      return String.Format("{0}{1}", Path.GetFileNameWithoutExtension(this.Name), SELLEVAN_WPK_RESOURCE_SUFIX);
    }

    private string FormatName(string Name)
    {
      // Replaces every slash, so 'a/b' becomes 'a@b'.
      return Name.Replace("/", "@");
    }
    #endregion
  }
}
