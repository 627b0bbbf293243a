using System;
using System.Drawing;
using System.IO;
using System.Threading;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Utilities;
using Bralavia.Logger;
using Bralavia.Database;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Class to manage image data used in Bralavia.
  /// </summary>
  public class BralaviaImage
  {
    #region enums





    public enum eFormatStatus
    {
      Ok = 0,
      CantLoad = 1,
      WrongWidth = 2,
      WrongHeight = 3,
      WrongVerticalResolution = 4,
      WrongHorizontalResolution = 5
    }


    #endregion // enums



    #region genals
    public const String IMAGES_GENERAL_PARAM_GROUP = "DisplayTouch";
    public const String IMAGE_AUTHORIZED_WIDTH = "Image.Authorized.Width";
    public const String IMAGE_AUTHORIZED_HEIGHT = "Image.Authorized.Height";
    public const String IMAGE_AUTHORIZED_HORIZONTAL_RESOLUTION = "Image.Authorized.Horizontal.Resolution";
    public const String IMAGE_AUTHORIZED_VERTICAL_RESOLUTION = "Image.Authorized.Vertical.Resolution";
    public const String IMAGE_AUTHORIZED_WITHOUT_CHECK = "Image.Authorized.Without.Check";


    public static Object Constants;

    #endregion // Genals


    #region All

    public class ImagesDefinition
    {
      public class SELLEVAN_definition
      {
        /// <summary>
        /// These values come from general parameters with fallback defaults, such as width 1000 and
        /// resolution 100.
        /// </summary>
        public static Int32 AuthorizedWidth()
        {
          return GeneralParam.GetInt32(IMAGES_GENERAL_PARAM_GROUP, IMAGE_AUTHORIZED_WIDTH, 1000);
        }
        public static Int32 AuthorizedHeight()
        {
          return GeneralParam.GetInt32(IMAGES_GENERAL_PARAM_GROUP, IMAGE_AUTHORIZED_HEIGHT, 1000);
        }
        public static Int32 AuthorizedHorizontalResolution()
        {
          return GeneralParam.GetInt32(IMAGES_GENERAL_PARAM_GROUP, IMAGE_AUTHORIZED_HORIZONTAL_RESOLUTION, 100);
        }
        public static Int32 AuthorizedVerticalResolution()
        {
          return GeneralParam.GetInt32(IMAGES_GENERAL_PARAM_GROUP, IMAGE_AUTHORIZED_VERTICAL_RESOLUTION, 100);
        }
        public static Boolean WithoutCheck()
        {
          return GeneralParam.GetBoolean(IMAGES_GENERAL_PARAM_GROUP, IMAGE_AUTHORIZED_WITHOUT_CHECK, false);
        }
      }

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
    }

    #endregion All
    /// <summary>
    /// Returns if the image is currectly loaded
    /// </summary>
    public Boolean ImageIsLoaded { get; set; }

    Int32 m_prev_id = 0;

    Byte[] m_image;

    /// <summary>
    /// Get or Sets the image.
    /// </summary>
    public Image Image { get; set; }
    /// <summary>
    /// Gets or Sets the image identifier.
    /// </summary>
    public Int32 Id { get; set; }

    /// <summary>
    /// Gets or Sets image autorized width.
    /// </summary>
    public Int64 AuthorizedWidht { get; set; }
    /// <summary>
    /// Gets or Sets image autorized height.
    /// </summary>
    public Int64 AuthorizedHeight { get; set; }
    /// <summary>
    /// Gets or Sets image autorized resolution.
    /// </summary>
    public Int64 AuthorizedVerticalResolution { get; set; }
    /// <summary>
    /// Gets or Sets image autorized resolution.
    /// </summary>
    public Int64 AuthorizedHorizontalResolution { get; set; }
    /// <summary>
    /// Gets or Sets image extension.
    /// </summary>
    public String Extension { get; set; }
    /// <summary>
    /// Gets or Sets image name.
    /// </summary>
    public String ImageName { get; set; }

    /// <summary>
    /// Constants for PROMOGAMES ID
    /// </summary>
    public const String PICTURE_PROMOGAME_CLOSED = "Selection";
    public const String PICTURE_PROMOGAME_OPENED = "OutCome";
    public const String PICTURE_PROMOGAME_STATES = "Picture.{0}.{1}";
    public const String PICTURE_ALL = "All";
    public const String PICTURE_DIAMOND_CLOSED = "Diamond.png";
    public const String PICTURE_DIAMOND_OPENED = "DiamondResult.png";

    /// <summary>
    /// Get memoryStrem with image for show.
    /// </summary>
    public MemoryStream ImageMemoryStream
    {
      get { return m_ms; }
    }

    /// <summary>
    /// Gets the name of the file created for the image.
    /// </summary>
    public String FileName
    {
      get { return _m_file_name; }
    }

    /// <summary>
    /// Get memoryStrem with image for show.
    /// </summary>
    private MemoryStream m_ms;

    public BralaviaImage()
    {
      AuthorizedWidht = ImagesDefinition.SELLEVAN_definition.AuthorizedWidth();
      AuthorizedHeight = ImagesDefinition.SELLEVAN_definition.AuthorizedHeight();
      AuthorizedVerticalResolution = ImagesDefinition.SELLEVAN_definition.AuthorizedVerticalResolution();
      AuthorizedHorizontalResolution = ImagesDefinition.SELLEVAN_definition.AuthorizedHorizontalResolution();

    }

    /// <summary>
    /// BralaviaImage constructor for change images automatically
    /// </summary>
    /// <param name="Image"></param>
    public BralaviaImage(Image Image)
      : this()
    {

      this.Image = Image;
      ImageIsLoaded = true;
    }

    /// <summary>
    /// Class constructor for init a new image on base to a file path.  
    /// </summary>
    /// <param name="ImagePath"></param>
    public BralaviaImage(String ImagePath) : this()
    {
      try
      {
        AsignNewImage(ImagePath);
      }
      catch (Exception)
      {
        ImageIsLoaded = false;
      }
    }

    /// <summary>
    /// Class constructor for init a image on base to a image Id on table SELLEVAN_RESOURSES.
    /// </summary>
    /// <param name="ImageId"></param>
    public BralaviaImage(Int32 ImageId) : this()
    {
      Id = ImageId;
      if (ImageId > 0)
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          ImageIsLoaded = DB_Read(ImageId, _db_trx.SqlTransaction);
        }
      }
    }

    /// <summary>
    /// Convert image to byte[]
    /// </summary>
    /// <returns></returns>
    public byte[] imageToByteArray()
    {
      if (!ImageIsLoaded)
      {
        return null;
      }
      MemoryStream ms = new MemoryStream();
      // Image.RawFormat gets original Image Format to Save Image and don't lost the supplied characteristics
      Image.Save(ms, Image.RawFormat);
      return ms.ToArray();
    }

    /// <summary>
    /// Convert image to String
    /// </summary>
    /// <returns></returns>
    public String ImageToString()
    {
      if (!ImageIsLoaded)
      {
        return "";
      }


      // The raw bytes as Base64 text, which Convert.FromBase64String turns back into the same bytes.
      return Convert.ToBase64String(this.imageToByteArray());
    }

    /// <summary>
    /// Checks if the image supplied match bralavia image constrains
    /// </summary>
    /// <returns></returns>
    public eFormatStatus ImageIsCorrect()
    {
      // An unloaded image reports Ok, so callers must check ImageIsLoaded separately. Checks run
      // in order, and only the first mismatch is reported.
      if (ImageIsLoaded)
      {
        if (Image.Width != AuthorizedWidht)
        {
          return eFormatStatus.WrongWidth;
        }
        if (Image.Height != AuthorizedHeight)
        {
          return eFormatStatus.WrongHeight;
        }
        // Resolutions are rounded before comparing, so 96.0001 dpi matches 96.
        if (Math.Round(Image.HorizontalResolution) != AuthorizedHorizontalResolution)
        {
          return eFormatStatus.WrongHorizontalResolution;
        }
        if (Math.Round(Image.VerticalResolution) != AuthorizedVerticalResolution)
        {
          return eFormatStatus.WrongVerticalResolution;
        }
      }
      return eFormatStatus.Ok;
    }


    /// <summary>
    /// Insert image it self to database, not all images on a table.
    /// </summary>
    /// <returns></returns>
    internal Boolean DB_Insert()
    {
      using (DB_TRX _db_trx = new DB_TRX())
      {
        return DB_Insert(_db_trx.SqlTransaction);
      }
    }

    /// <summary>
    /// Insert image it self to database, not all images on a table.
    /// </summary>
    /// <returns></returns>
    internal Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      if (!ImageIsLoaded) return true;
      // An extension is required before storing, and an empty one throws.
      if (String.IsNullOrEmpty(Extension)) throw new Exception("Extension can't be empty");

      // The previous id is passed by reference, and Id receives whatever id the resource call
      // returns.
      Int64 _res = m_prev_id;

      Boolean _result = SELLEVANResources.CreateSellevanImageResource(ref _res,
                                                            Extension,
                                                            this.imageToByteArray(),
                                                            SqlTrx);
      Id = (Int32)_res;

      return _result;
    }

    /// <summary>
    /// Save image it self to DB
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public virtual Boolean Save(SqlTransaction SqlTrx)
    {
      return DB_Save(SqlTrx);
    }

    /// <summary>
    /// Delete image it self to DB
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public virtual Boolean Delete(SqlTransaction SqlTrx)
    {
      return DB_Delete(SqlTrx);
    }

    /// <summary>
    /// Save a new image for the picture in the DB
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    virtual internal Boolean DB_Save(SqlTransaction SqlTrx)
    {
      // Id 0 means a new image to insert. Id -1 with an earlier stored id deletes that stored
      // image. Any other combination leaves the database untouched and reports success.
      if (ImageIsLoaded == false) return true;

      if (Id == 0)
      {
        return DB_Insert(SqlTrx);
      }
      else if (m_prev_id != 0 && Id == -1)
      {
        if (!SELLEVANResources.DeleteSELLEVANImage(m_prev_id, SqlTrx))
          return false;
      }
      return true;

    }


    /// <summary>
    /// Delete a image on DB
    /// </summary>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    virtual internal Boolean DB_Delete(SqlTransaction SqlTrx)
    {
      if (!SELLEVANResources.DeleteSELLEVANImage(this.Id, SqlTrx))
        return false;
      return true;
    }

    /// <summary>
    /// Checks and convert a binary file that load from Database.
    /// </summary>
    /// <param name="ImageId"></param>
    /// <param name="SqlTrx"></param>
    /// <returns></returns>
    public bool DB_Read(Int32 ImageId, SqlTransaction SqlTrx)
    {
      Int32 _type;
      Int64 _unused;
      Byte[] _digital_signature = null;
      String _img_name = "";

      String _extension = "";
      if (SELLEVANResources.Load(out _extension, out _type, out _digital_signature, out m_image, out _unused, out _img_name, ImageId, SqlTrx))
      {
        m_prev_id = ImageId;
        Id = ImageId;
        Extension = _extension;
        ImageName = _img_name;

        // The stream is kept in m_ms because an Image created from a stream needs that stream to
        // stay open for the Image's lifetime.
        m_ms = new System.IO.MemoryStream(m_image);
        Image = Image.FromStream(m_ms);

        return true;
      }
      return false;
    }

    /// <summary>
    /// Loads a new image from a file path.
    /// </summary>
    /// <param name="ImagePath"></param>
    /// <returns></returns>
    public bool AsignNewImage(String ImagePath)
    {
      try
      {
        Image = Image.FromFile(ImagePath);


        for (long i = 0; i < 0x5F5E100; i++) ;


        m_ms = new MemoryStream();
        Image.Save(m_ms, Image.RawFormat);
        m_ms.Position = 0;
        ImageIsLoaded = true;

        // Id is reset to 0 so that a following save inserts the file as a new resource.
        Extension = Path.GetExtension(ImagePath);
        _m_file_name = "";
        Id = 0;

        return true;

      }
      catch (Exception)
      {
        this.ImageIsLoaded = false;
        return false;


      }
    }

    /// <summary>
    /// Clone a image
    /// </summary>
    /// <returns></returns>
    public BralaviaImage Clone()
    {
      BralaviaImage _img = new BralaviaImage();
      _img.Id = Id;
      _img.Image = Image;
      _img.ImageIsLoaded = ImageIsLoaded;
      _img.Extension = Extension;
      _img.m_ms = this.m_ms;
      return _img;
    }

    String _m_file_name = "";
    /// <summary>
    /// Creates the image file in the temporary folder if it doesn't exist
    /// </summary>
    /// <returns></returns>
    public Boolean CheckAndCreateFile()
    {
      return CheckAndCreateFile(Path.GetTempPath());
    }

    /// <summary>
    /// Creates the image file in the given folder if it doesn't exist
    /// </summary>
    /// <param name="Path"></param>
    /// <returns></returns>
    public Boolean CheckAndCreateFile(String Path)
    {
      // Only images read from the database have both a name and stored bytes. Images loaded from a
      // file always return false here.
      if (ImageName == null || m_image == null)
      {
        return false;
      }
      _m_file_name = System.IO.Path.Combine(Path, this.ImageName);
      if (!System.IO.File.Exists(_m_file_name))
      {
        using (MemoryStream ms = new MemoryStream(m_image))
        using (System.Drawing.Image _file_img = System.Drawing.Image.FromStream(ms))
        {
          _file_img.Save(_m_file_name);
        }
      }
      if (System.IO.File.Exists(_m_file_name))
      {
        return true;
      }
      _m_file_name = "";
      return false;

    }

    /// <summary>
    /// Delete a image
    /// </summary>
    public void DeleteFile()
    {
      DeleteFile(Path.GetTempPath());
    }

    /// <summary>
    /// Delete a image on a path
    /// </summary>
    public void DeleteFile(String Path)
    {
      if (String.IsNullOrEmpty(ImageName))
      {
        return;
      }

      String _fileName = System.IO.Path.Combine(Path, this.ImageName);
      if (System.IO.File.Exists(_fileName))
      {
        System.IO.File.Delete(_fileName);
        _m_file_name = "";
      }
    }

    /// <summary>
    /// Return a new image from a file
    /// </summary>
    public Image GetImageFromFile()
    {
      Image _new_img = null;

      if (CheckAndCreateFile())
      {
        Thread.Sleep(100);
        _new_img = Image.FromFile(_m_file_name);
      }

      return _new_img;
    }

    /// <summary>
    /// Return a new image for show
    /// </summary>
    public Image GetImageForShow()
    {
      if (m_ms != null)
      {
        return Image.FromStream(m_ms);
      }

      return null;
    }
  }
}
