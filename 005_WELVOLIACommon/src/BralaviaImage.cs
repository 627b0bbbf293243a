/*
 * Keeps one display image as a System.Drawing.Image, plus its raw resource bytes and a re-readable
 * MemoryStream when it was loaded that way. It can be filled from a local file through
 * AsignNewImage, which marks it new with Id 0, or from the SELLEVAN resource store through
 * DB_Read, which also records m_prev_id, or from an Image handed in. DB_Save uses Id and m_prev_id
 * to choose between inserting a new resource, deleting the replaced one, or writing nothing. Size
 * and resolution limits are loaded from general parameters when an instance is built, and
 * ImageIsCorrect checks them. CheckAndCreateFile writes a store-read image to a temp file.
 */
using System.Data.SqlClient;
using System;
using System.IO;
using System.Text;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;
using System.Data;
using System.Security.Cryptography.X509Certificates;
using System.Security.Cryptography;
using System.Security;
using System.Threading;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Holds a display image in memory and can load it from a file or from the SELLEVAN resource store. It
  /// checks its size and resolution and saves or deletes it there.
  /// </summary>
  public class BralaviaImage
  {
    /// <summary>
    /// General-parameter group that SELLEVAN_definition reads its limits from; the
    /// IMAGE_AUTHORIZED_* constants below are the keys inside it.
    /// </summary>
    public const String IMAGES_GENERAL_PARAM_GROUP = "DisplayTouch";
    // Constants
    public const String IMAGE_AUTHORIZED_WIDTH = "Image.Authorized.Width";
    public const String IMAGE_AUTHORIZED_HEIGHT = "Image.Authorized.Height";
    public const String IMAGE_AUTHORIZED_HORIZONTAL_RESOLUTION = "Image.Authorized.Horizontal.Resolution";
    public const String IMAGE_AUTHORIZED_VERTICAL_RESOLUTION = "Image.Authorized.Vertical.Resolution";
    public const String IMAGE_AUTHORIZED_WITHOUT_CHECK = "Image.Authorized.Without.Check";
    public const String PICTURE_PROMOGAME_CLOSED = "Selection";
    public const String PICTURE_PROMOGAME_OPENED = "OutCome";
    /// <summary>
    /// Format string with two placeholders, e.g. String.Format(PICTURE_PROMOGAME_STATES, "X",
    /// PICTURE_PROMOGAME_OPENED) gives "Picture.X.OutCome".
    /// </summary>
    public const String PICTURE_PROMOGAME_STATES = "Picture.{0}.{1}";
    public const String PICTURE_ALL = "All";
    public const String PICTURE_DIAMOND_CLOSED = "Diamond.png";
    public const String PICTURE_DIAMOND_OPENED = "DiamondResult.png";


    /// <summary>
    /// Resource id the image was last read under by DB_Read, zero if none. It seeds the id passed
    /// to the store in DB_Insert and is the resource DB_Save deletes when Id is set to -1.
    /// </summary>
    private Int32 m_prev_id = 0;
    /// <summary>
    /// Raw bytes filled only by DB_Read. CheckAndCreateFile needs them, so an image loaded from a
    /// file or passed in as an Image cannot be written to a temp file.
    /// </summary>
    private Byte[] m_image = null;
    private String _m_file_name = "";
    /// <summary>
    /// Stream behind the current image, held by the instance because an Image made with
    /// Image.FromStream needs its stream open for as long as the image is used.
    /// </summary>
    private MemoryStream m_ms = null;

    public Boolean ImageIsLoaded { get; set; }

    public System.Drawing.Image Image { get; set; }

    public Int32 Id { get; set; }

    public Int64 AuthorizedWidht { get; set; }

    public Int64 AuthorizedHeight { get; set; }

    public Int64 AuthorizedVerticalResolution { get; set; }

    public Int64 AuthorizedHorizontalResolution { get; set; }

    public String Extension { get; set; }

    public String ImageName { get; set; }

    public MemoryStream ImageMemoryStream { get { return m_ms; } }

    public String FileName { get { return _m_file_name; } }

    public class ImagesDefinition
    {
      /// <summary>
      /// Limits from the Quadelio group with fallbacks of 1010 x 1010 pixels at 100 dpi. No
      /// constructor loads them, so they take effect only when a caller assigns them to the
      /// Authorized* properties.
      /// </summary>
      public class SELLEVAN43
      {
        public static Int32 AuthorizedWidth()
        {
          return GeneralParam.GetInt32("Quadelio", "SELLEVAN43.PROMOGAME.OPEN.WIDTH", 1010);
        }
        public static Int32 AuthorizedHeight()
        {
          return GeneralParam.GetInt32("Quadelio", "SELLEVAN43.PROMOGAME.OPEN.HEIGHT", 1010);
        }
        public static Int32 AuthorizedHorizontalResolution()
        {
          return GeneralParam.GetInt32("Quadelio", "SELLEVAN43.PROMOGAME.OPEN.HORIZONTALRESOLUTION", 100);
        }
        public static Int32 AuthorizedVerticalResolution()
        {
          return GeneralParam.GetInt32("Quadelio", "SELLEVAN43.PROMOGAME.OPEN.VERTICALRESOLUTION", 100);
        }
      }

      /// <summary>
      /// Limits from the DisplayTouch group with fallbacks of 1000 x 1000 pixels at 100 dpi; every
      /// constructor loads these.
      /// </summary>
      public class SELLEVAN_definition
      {
        public static Int32 AuthorizedWidth()
        {
          return GeneralParam.GetInt32(BralaviaImage.IMAGES_GENERAL_PARAM_GROUP, BralaviaImage.IMAGE_AUTHORIZED_WIDTH, 1000);
        }
        public static Int32 AuthorizedHeight()
        {
          return GeneralParam.GetInt32(BralaviaImage.IMAGES_GENERAL_PARAM_GROUP, BralaviaImage.IMAGE_AUTHORIZED_HEIGHT, 1000);
        }
        public static Int32 AuthorizedHorizontalResolution()
        {
          return GeneralParam.GetInt32(BralaviaImage.IMAGES_GENERAL_PARAM_GROUP, BralaviaImage.IMAGE_AUTHORIZED_HORIZONTAL_RESOLUTION, 100);
        }
        public static Int32 AuthorizedVerticalResolution()
        {
          return GeneralParam.GetInt32(BralaviaImage.IMAGES_GENERAL_PARAM_GROUP, BralaviaImage.IMAGE_AUTHORIZED_VERTICAL_RESOLUTION, 100);
        }
        public static Boolean WithoutCheck()
        {
          return GeneralParam.GetBoolean(BralaviaImage.IMAGES_GENERAL_PARAM_GROUP, BralaviaImage.IMAGE_AUTHORIZED_WITHOUT_CHECK, false);
        }
      }
    }

    public enum eFormatStatus
    {
      Ok = 0,
      CantLoad = 1,
      WrongWidth = 2,
      WrongHeight = 3,
      WrongVerticalResolution = 4,
      WrongHorizontalResolution = 5
    }

    /// <summary>
    /// Every instance starts with the display-touch limits, not the SELLEVAN43 ones.
    /// </summary>
    public BralaviaImage()
    {
      AuthorizedWidht = ImagesDefinition.SELLEVAN_definition.AuthorizedWidth();
      AuthorizedHeight = ImagesDefinition.SELLEVAN_definition.AuthorizedHeight();
      AuthorizedVerticalResolution = ImagesDefinition.SELLEVAN_definition.AuthorizedVerticalResolution();
      AuthorizedHorizontalResolution = ImagesDefinition.SELLEVAN_definition.AuthorizedHorizontalResolution();
    }

    /// <summary>
    /// Takes the caller's Image as it is: no stream, bytes, extension or Id are set, so
    /// GetImageForShow returns null and DB_Insert throws unless Extension is assigned first.
    /// </summary>
    public BralaviaImage(Image Image)
      : this()
    {
      this.Image = Image;
      ImageIsLoaded = true;
    }

    public BralaviaImage(String ImagePath)
      : this()
    {
      // A failed load leaves the instance unloaded rather than letting construction throw.
      try
      {
        AsignNewImage(ImagePath);
      }
      catch
      {
        this.ImageIsLoaded = false;
      }

    }

    public BralaviaImage(Int32 ImageId)
      : this()
    {
      Id = ImageId;

      // Zero or negative ids skip the read, leaving ImageIsLoaded false while Id keeps the given
      // value.
      if (ImageId > 0)
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          // Set from the DB_Read result, so a missing resource leaves the instance unloaded.
          ImageIsLoaded = DB_Read(ImageId, _db_trx.SqlTransaction);
        }
      }
    }

    /// <summary>
    /// Converts actual local image to byte array
    /// </summary>
    public byte[] imageToByteArray()
    {
      if (!ImageIsLoaded)
      {
        return null;
      }

      // RawFormat re-encodes in the format the image was decoded from, so a PNG read from disk
      // comes back as PNG bytes.
      MemoryStream _ms = new MemoryStream();
      Image.Save(_ms, Image.RawFormat);

      return _ms.ToArray();
    }

    /// <summary>
    /// Convert actual local image to string
    /// </summary>
    public String ImageToString()
    {
      if (!ImageIsLoaded)
      {
        return "";
      }

      // The raw image bytes as Base64 text, which Convert.FromBase64String turns back into the same bytes.
      return Convert.ToBase64String(imageToByteArray());
    }

    /// <summary>
    /// Check the actual local image to determine if it has the correct size and resolutions
    /// </summary>
    public eFormatStatus ImageIsCorrect()
    {
      // An unloaded instance passes. The checks run width, height, horizontal then vertical
      // resolution and report only the first mismatch: with limits 1000 x 1000 at 100 dpi, a 1000
      // x 800 image gives WrongHeight before resolution is looked at, and a 1000 x 1000 image at
      // 96 dpi gives WrongHorizontalResolution.
      if (!ImageIsLoaded)
      {
        return eFormatStatus.Ok;
      }

      if (Image.Width != AuthorizedWidht)
      {
        return eFormatStatus.WrongWidth;
      }
      if (Image.Height != AuthorizedHeight)
      {
        return eFormatStatus.WrongHeight;
      }
      if (Image.HorizontalResolution != AuthorizedHorizontalResolution)
      {
        return eFormatStatus.WrongHorizontalResolution;
      }
      if (Image.VerticalResolution != AuthorizedVerticalResolution)
      {
        return eFormatStatus.WrongVerticalResolution;
      }

      return eFormatStatus.Ok;
    }

    /// <summary>
    /// Insert current image in database
    /// </summary>
    internal Boolean DB_Insert()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_Insert(_db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Insert current image in database
    /// </summary>
    internal Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      Int64 _output_resource_id;
      Boolean _created;

      // An unloaded image counts as success without writing anything.
      if (!ImageIsLoaded)
      {
        return true;
      }

      // The extension is stored with the resource; after AsignNewImage it is the file's extension
      // including the dot, e.g. ".png".
      if (String.IsNullOrEmpty(Extension))
      {
        throw new Exception("Extension can't be empty");
      }

      // The previously read id goes in by reference, and whatever id the store hands back becomes
      // Id, cast to Int32.
      _output_resource_id = m_prev_id;

      _created = SELLEVANResources.CreateSellevanImageResource(ref _output_resource_id, Extension, imageToByteArray(), SqlTrx);

      Id = (Int32)_output_resource_id;

      return _created;
    }

    public virtual Boolean Save(SqlTransaction SqlTrx)
    {
      return DB_Save(SqlTrx);
    }

    public virtual Boolean Delete(SqlTransaction SqlTrx)
    {
      return DB_Delete(SqlTrx);
    }

    /// <summary>
    /// Save current image
    /// </summary>
    internal virtual Boolean DB_Save(SqlTransaction SqlTrx)
    {
      // Unloaded gives true with no write. Id 0, as set by AsignNewImage, inserts a new resource.
      // Id -1 with a previous id deletes the previously read resource. Any other Id returns true
      // without writing, so an image read from the store and left unchanged is not rewritten.
      if (!ImageIsLoaded)
      {
        return true;
      }

      // New Image
      if (Id == 0)
      {
        return DB_Insert(SqlTrx);
      }

      // Changed image
      if (m_prev_id != 0 && Id == -1)
      {
        if (!SELLEVANResources.DeleteSELLEVANImage(m_prev_id, SqlTrx))
        {
          return false;
        }
      }

      return true;
    }

    /// <summary>
    /// Deletes the resource under the current Id whether or not an image is loaded, and passes the
    /// store's result back.
    /// </summary>
    internal virtual Boolean DB_Delete(SqlTransaction SqlTrx)
    {
      if (!SELLEVANResources.DeleteSELLEVANImage(Id, SqlTrx))
      {
        return false;
      }

      return true;
    }

    /// <summary>
    /// Read a image from database
    /// </summary>
    public Boolean DB_Read(Int32 ImageId, SqlTransaction SqlTrx)
    {
      Int32 _content_type;
      Int64 _lenght;
      Byte[] _sha1;
      String _content_name;
      String _extension;

      // On success the extension, name and id are copied so a later DB_Save or CheckAndCreateFile
      // can use them; on failure only m_image, written through the out parameter, may change.
      if (SELLEVANResources.Load(out _extension, out _content_type, out _sha1, out m_image, out _lenght, out _content_name, ImageId, SqlTrx))
      {
        m_prev_id = ImageId;
        Id = ImageId;
        Extension = _extension;
        ImageName = _content_name;

        // Convert byte[] to Image
        m_ms = new MemoryStream(m_image);
        Image = Image.FromStream(m_ms);

        return true;
      }

      return false;
    }

    /// <summary>
    /// Reads local file to set a Image
    /// </summary>
    public Boolean AsignNewImage(String ImagePath)
    {
      Int64 _sleep_loop_count;

      try
      {
        // Image.FromFile keeps the file open until the image is disposed.
        Image = Image.FromFile(ImagePath);


        for (_sleep_loop_count = 0; _sleep_loop_count < 100000000; _sleep_loop_count++)
        {
          //WAIT
        }

        // Re-encoded copy of the file image, rewound to 0 so GetImageForShow decodes it from the
        // start.
        m_ms = new MemoryStream();

        Image.Save(m_ms, Image.RawFormat);
        m_ms.Position = 0;
        ImageIsLoaded = true;
        Extension = Path.GetExtension(ImagePath);
        _m_file_name = "";
        // Id 0 makes the next DB_Save insert the image as new. m_prev_id is kept, so DB_Insert
        // passes the earlier resource id to the store.
        Id = 0;
      }
      catch (Exception)
      {
        ImageIsLoaded = false;

        return false;
      }

      return true;
    }

    /// <summary>
    /// The copy shares the same Image and m_ms objects, and its Authorized* limits are read afresh
    /// by the parameterless constructor. m_prev_id, m_image and ImageName stay at their defaults,
    /// so the copy cannot write a temp file.
    /// </summary>
    public BralaviaImage Clone()
    {
      return new BralaviaImage
      {
        Id = Id,
        Image = Image,
        ImageIsLoaded = ImageIsLoaded,
        Extension = Extension,
        m_ms = m_ms
      };
    }

    public Boolean CheckAndCreateFile()
    {
      return CheckAndCreateFile(@Path.GetTempPath());
    }

    public Boolean CheckAndCreateFile(String Path)
    {
      // Only an image read by DB_Read has both a name and raw bytes; any other instance returns
      // false here.
      if (ImageName == null || m_image == null)
      {
        return false;
      }

      _m_file_name = System.IO.Path.Combine(Path, ImageName);
      // An existing file of that name is reused as it is and not overwritten.
      if (!File.Exists(_m_file_name))
      {
        using (MemoryStream _ms = new MemoryStream(m_image))
        {
          // Replaces Image with one decoded from its own copy of the bytes, which stays open after
          // this block.
          Image = Image.FromStream(new MemoryStream(_ms.ToArray()));
          Image.Save(_m_file_name);
        }
      }

      // Success means the file is present; after a failure FileName is empty.
      if (File.Exists(_m_file_name))
      {
        return true;
      }

      _m_file_name = "";

      return false;
    }

    public void DeleteFile()
    {
      DeleteFile(@Path.GetTempPath());
    }

    public void DeleteFile(String Path)
    {
      // Without ImageName no file name can be built, so nothing is deleted.
      if (String.IsNullOrEmpty(ImageName))
      {
        return;
      }

      String _file_name = System.IO.Path.Combine(Path, ImageName);
      if (File.Exists(_file_name))
      {
        // _m_file_name is cleared only when a file was actually deleted.
        File.Delete(_file_name);
        _m_file_name = "";
      }
    }

    public System.Drawing.Image GetImageFromFile()
    {
      System.Drawing.Image _temp_img;
      _temp_img = null;

      // Writes the temp file if needed, then loads from it; returns null when no file could be
      // produced.
      if (CheckAndCreateFile())
      {
        // Add thread wait for image can be loaded
        Thread.Sleep(100);
        // Image.FromFile keeps the temp file open until the returned image is disposed, so
        // File.Delete on that name throws while it is in use.
        _temp_img = System.Drawing.Image.FromFile(_m_file_name);
      }

      return _temp_img;
    }

    public System.Drawing.Image GetImageForShow()
    {
      // m_ms is set only by DB_Read and AsignNewImage; each call decodes a new Image from that
      // shared stream.
      if (m_ms != null)
      {
        return System.Drawing.Image.FromStream(m_ms);
      }

      return null;
    }
  }
}
