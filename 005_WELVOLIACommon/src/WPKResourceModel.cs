namespace WELVOLIA.Common
{
  using System;
  using System.IO;
  using System.Security.Cryptography;

  /// <summary>
  /// The derived properties are recomputed from ResourceData on every access.
  /// </summary>
  public class WPKResourceModel
  {
    public const String SELLEVAN_WPK_RESOURCE_SUFIX = "_PACKAGE";

    /// <summary>
    /// Gets or sets the WPK identifier
    /// </summary>
    public Int32 Id { get; set; }

    /// <summary>
    /// Gets or sets the WPK file name
    /// </summary>
    public String Name { get; set; }

    /// <summary>
    /// Gets or sets the resource identifier
    /// </summary>
    public Int64 ResourceId { get; set; }

    /// <summary>
    /// Gets or sets the possible file extensions
    /// </summary>
    public String Extension { get; set; }

    /// <summary>
    /// Gets or sets the WPK file hash
    /// </summary>
    public String Signature { get; set; }

    /// <summary>
    /// Gets or sets the WPK version
    /// </summary>
    public String Version { get; set; }

    /// <summary>
    /// Gets or sets the WPK data stream
    /// </summary>
    public MemoryStream ResourceData { get; set; }

    /// <summary>
    /// Gets or sets the WPK last update
    /// </summary>
    public DateTime LastUpdate { get; set; }

    /// <summary>
    /// Gets or sets the WPK deploy date
    /// </summary>
    public DateTime DeployDate { get; set; }

    /// <summary>
    /// Gets the file size
    /// </summary>
    public Int32 Length
    {
      get { return this.GetLength(); }
    }

    /// <summary>
    /// Gets the the stream data
    /// </summary>
    public Byte[] Data
    {
      // MemoryStream.ToArray copies the whole buffer whatever the stream position is, so each
      // access returns a new array.
      get { return this.GetData(); }
    }

    /// <summary>
    /// Gets the hash value
    /// </summary>
    public Byte[] Hash
    {
      // SHA-1 over the full buffer, computed anew on each access. The result is not compared with
      // Signature here.
      get { return this.GetHash(); }
    }

    /// <summary>
    /// Gets the resource file name
    /// </summary>
    public String ResourceName
    {
      get { return this.GetResourceFileName(); }
    }

    /// <summary>
    /// Gets the file name
    /// </summary>
    public String FileName
    {
      get { return this.GetFileName(); }
    }

    /// <summary>
    /// Initialize the object
    /// </summary>
    public WPKResourceModel()
    { }    

    /// <summary>
    /// Initializes the object with the parameters
    /// </summary>
    /// <param name="Id">WPK database identifier</param>
    /// <param name="Name">WPK file name</param>
    /// <param name="ResourceId">WPK resource identifier</param>
    /// <param name="Extension">WPK possible file extension</param>
    /// <param name="Signature">WPK file hash signature</param>
    /// <param name="Version"> WPK version</param>
    /// <param name="ResourceData">WPK data stream</param>
    public WPKResourceModel(Int32 Id,
                            String Name,
                            Int64 ResourceId,
                            String Extension,
                            String Signature,
                            String Version,
                            MemoryStream ResourceData)
    {
      this.Id = Id;
      this.Name = Name;
      this.ResourceId = ResourceId;
      this.ResourceData = ResourceData;
      this.Extension = Extension;
      this.Signature = Signature;
      this.Version = Version;
    }

    /// <summary>
    /// Gets the data of the resource
    /// </summary>
    /// <returns>data as byte[]</returns>
    private Byte[] GetData()
    {
      // Null when no stream is set.
      return this.ResourceData == null ? null : this.ResourceData.ToArray();
    }

    /// <summary>
    /// Gets the hash value
    /// </summary>
    /// <returns></returns>
    private Byte[] GetHash()
    {
      if (this.ResourceData == null)
        return null;

      using (SHA1 _sha1 = SHA1.Create())
      {
        return _sha1.ComputeHash(this.GetData());
      }
    }

    /// <summary>
    /// Gets the lenght of the data
    /// </summary>
    /// <returns>data lenght</returns>
    private Int32 GetLength()
    {
      // 0 when no stream is set.
      return this.ResourceData != null ? (Int32)this.ResourceData.Length : 0;
    }

    /// <summary>
    /// Gets the resource file name
    /// </summary>
    /// <returns>file name formated</returns>
    private String GetFileName()
    {
      // No dot is inserted, so Extension must carry its own dot, for example "pkg" + ".wpk".
      return String.Format("{0}{1}", this.Name, this.Extension);
    }

    /// <summary>
    /// Gets the resource file name
    /// </summary>
    /// <returns>file name formated</returns>
    private String GetResourceFileName()
    {
      // Drops the directory and the last extension of Name, so "dir/pkg.zip" becomes
      // "pkg_PACKAGE".
      return String.Format("{0}{1}",
                           Path.GetFileNameWithoutExtension(this.Name),
                           WPKResourceModel.SELLEVAN_WPK_RESOURCE_SUFIX);
    }

    /// <summary>
    /// Verifies and replaces not allowed characters by valid ones
    /// </summary>
    /// <remarks>
    /// The @ is allowed for the WPK controller but not the / neither the \
    /// </remarks>
    /// <param name="Name"></param>
    /// <returns>file name as string without not allowed characters</returns>
    private String FormatName(String Name)
    {
      // For example, "a/b" becomes "a@b".
      return Name.Replace("/", "@");
    }
  }
}
