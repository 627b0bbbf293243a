/*
 * Base class for document templates that collect field values and images, then render them into an
 * output document. SetField, SetImage and SetScaleImage record data and raise m_changed, which
 * subclasses check to decide whether the output must be regenerated before showing, printing,
 * saving or streaming. Create chooses a subclass from a file extension or an enum value, and
 * callers get a non-null result only for the PDF and, from a stream, Excel cases. The static Save
 * and CopyToMemory copy a stream from position 0 in 8 KB chunks. The virtual members do nothing or
 * return false or null unless a subclass overrides them.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Drawing;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using System.Windows.Forms;
using System.Data;


namespace WELVOLIA.Common
{
  public abstract class Template
  {
    /// <summary>
    /// The action is stored on each ImageInfo, and TemplatePDF switches on ImageInfo.ActionImg to
    /// choose how an image is sized and placed.
    /// </summary>
    public enum ACTION_IMG
    {
      NONE = 0,
      SCALE_TO_FIT = 1
    }

    public enum TYPE_TEMPLATE
    {
      PDF = 0,
      WORD = 1,
      EXCEL = 2
    }
    #region Members

    /// <summary>
    /// Values keyed by form field name; setting the same name again overwrites the earlier value.
    /// </summary>
    protected Dictionary<String, String> m_fields;
    /// <summary>
    /// One row per image, holding its page number, its ImageInfo object and an Action code.
    /// </summary>
    protected System.Data.DataTable m_images;
    protected Stream m_stream_target;
    protected Stream m_stream_template;
    /// <summary>
    /// Raised by every SetField and image call; subclasses clear it after they rebuild the output.
    /// </summary>
    protected Boolean m_changed;
    protected String m_path_template;
    public String m_template_ext;
    #endregion

    /// <summary>
    /// Holds a decoded image, the rectangle it goes into, and how it should be fitted there.
    /// </summary>
    protected class ImageInfo
    {
      private System.Drawing.RectangleF m_rect;
      private System.Drawing.Image m_image;
      private ACTION_IMG m_action_img;

      public System.Drawing.RectangleF Rect
      {
        get { return m_rect; }
        set { m_rect = value; }
      }

      public System.Drawing.Image Image
      {
        get { return m_image; }
        set { m_image = value; }
      }

      /// <summary>
      /// Re-encodes the image in its own RawFormat on every read. GetBuffer returns the stream's
      /// whole internal array, which can be longer than the bytes actually written.
      /// </summary>
      public byte[] BytesImg
      {
        get
        {
          using (System.IO.MemoryStream _memory_img = new System.IO.MemoryStream())
          {
            m_image.Save(_memory_img, m_image.RawFormat);

            return _memory_img.GetBuffer();
          }
        }
      }

      public ACTION_IMG ActionImg
      {
        get { return m_action_img; }
        set { m_action_img = value; }
      }

    }

    #region Contructor

    public Template()
    {
      m_stream_template = null;
      m_stream_target = null;
      m_fields = new Dictionary<String, String>();
      m_images = new System.Data.DataTable();

      m_images.Columns.Add("NumPage", System.Type.GetType("System.Int32"));
      m_images.Columns.Add("Image", System.Type.GetType("System.Object"));
      // The rows added below set only NumPage and Image, so this column always keeps its NONE
      // default.
      m_images.Columns.Add("Action", System.Type.GetType("System.Int16")).DefaultValue = ((short)ACTION_IMG.NONE); 

      m_changed = false;
      m_path_template = "";
    }
    #endregion

    #region Public Methods

    public void SetField(String FieldName, String FieldValue)
    {
      m_changed = true;
      // The indexer adds a new key or replaces an existing value.
      m_fields[FieldName] = FieldValue;
    }

    /// <summary>
    /// The image always goes on page 1. The integer Rectangle is converted to the RectangleF that
    /// ImageInfo stores.
    /// </summary>
    public void SetImage(Byte[] ImageBytes, System.Drawing.Rectangle Rect)
    {
      ImageInfo _image_info = new ImageInfo();
      _image_info.Image = System.Drawing.Image.FromStream(new MemoryStream(ImageBytes));
      _image_info.Rect = Rect;

      m_changed = true;
      // Positional values fill NumPage = 1 and Image = the info object; Action gets its column
      // default.
      m_images.Rows.Add(1, _image_info);
    }
    /// <summary>
    /// Same as SetImage but marked SCALE_TO_FIT; TemplatePDF reads the rectangle of such images in
    /// centimetres rather than points.
    /// </summary>
    public void SetScaleImage(Byte[] ImageBytes, RectangleF Rect)
    {
      ImageInfo _image_info = new ImageInfo();
      _image_info.Image = System.Drawing.Image.FromStream(new MemoryStream(ImageBytes));
      _image_info.Rect = Rect;
      _image_info.ActionImg = ACTION_IMG.SCALE_TO_FIT;

      m_changed = true;
      m_images.Rows.Add(1, _image_info);
    }
    public virtual void Show()
    {
    }
    public virtual void Print()
    {
    }
    public virtual void SaveAs(String FileName)
    {
    }
    public virtual void Close()
    {
    }

    public virtual Boolean Fill()
    {
      return false;
    }
    public virtual List<String> Fields()
    {
      return null;
    }

    public virtual Stream GetStream()
    {
      return null;
    }

    /// <summary>
    /// The extension is upper-cased, so ".pdf" and ".Pdf" match alike. Only the .PDF case returns a
    /// template.
    /// </summary>
    public static Template Create(String FileNameTemplate)
    {
      switch (Path.GetExtension(FileNameTemplate).ToUpper())
      {
        case ".PDF":
          return new TemplatePDF(FileNameTemplate);
        case ".DOTX":
        case ".DOT":
          new TemplateWord(FileNameTemplate);
          return null;
        default:
          return null;
      }
    }

    /// <summary>
    /// Returns a template only for PDF and EXCEL.
    /// </summary>
    public static Template Create(MemoryStream MemoryStream, TYPE_TEMPLATE Type)
    {
      switch (Type)
      {
        case TYPE_TEMPLATE.PDF:
          return new TemplatePDF(MemoryStream);
        case TYPE_TEMPLATE.WORD:
          new TemplateWord(MemoryStream);
          return null;
        case TYPE_TEMPLATE.EXCEL:
          return new TemplateExcel(MemoryStream);
        default:
          return null;
      }
    }

    /// <summary>
    /// Copies the whole stream from its start into the file; an existing file is truncated first,
    /// so none of its old bytes remain.
    /// </summary>
    public static void Save(Stream StreamFile, String FileName)
    {
      FileStream _file_stream;
      Byte[] _byte_buffer = new Byte[8192];
      Int32 _bytes_read;

      _file_stream = File.Create(FileName);

      // Rewinding requires a seekable stream and means bytes already read before the call are
      // still written.
      StreamFile.Position = 0;
      while ((_bytes_read = StreamFile.Read(_byte_buffer, 0, _byte_buffer.Length)) > 0)
      {
        _file_stream.Write(_byte_buffer, 0, _bytes_read);
      }

      _file_stream.Flush();
      _file_stream.Close();
    }

    #endregion

    #region Protected Methods
    /// <summary>
    /// Stored by reference; TemplatePDF rewinds it before each read.
    /// </summary>
    protected void SetMemoryStreamTemplate(Stream TemplateStream)
    {
      m_stream_template = TemplateStream;
    }
    protected void SetFileNameTemplate(String TemplateFileName)
    {
      m_path_template = TemplateFileName;
    }
    #endregion

    #region Static methods

    /// <summary>
    /// Input must be seekable and is left positioned at its end, not closed. The copy is rewound to
    /// 0 so callers can read it immediately.
    /// </summary>
    public static MemoryStream CopyToMemory(Stream Input)
    {
      MemoryStream _stream;
      Byte[] _buff = new Byte[8192];
      Int32 _read;

      _stream = new MemoryStream();
      Input.Position = 0;

      while ((_read = Input.Read(_buff, 0, _buff.Length)) > 0)
      {
        _stream.Write(_buff, 0, _read);
      }

      _stream.Position = 0;

      return (_stream);
    }

    #endregion // Static methods
  }

}
