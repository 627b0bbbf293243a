/*
 * Base class for document templates: it collects field values and images, then a format-specific
 * subclass fills a copy of the template into a target stream. SetField, SetImage and SetScaleImage
 * only record data and set m_changed. Subclasses check that flag to decide when to refill. The
 * Create factories pick the subclass by file extension or by declared type. Save and CopyToMemory
 * are static helpers that rewind their source and copy it in 8 KB chunks.
 */
using System;
using System.Data;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using WELVOLIA.Common.TITA;

namespace WELVOLIA.Common
{
  public abstract class Template
  {
    public enum TYPE_TEMPLATE
    {
      PDF,
      WORD,
      EXCEL
    }

    public enum ACTION_IMG
    {
      NONE = 0,
      SCALE_TO_FIT = 1,
      // Name TemplateExcel.cs gives an image placed as it is (NONE).
      ADD = NONE
    }

    public String m_template_ext;

    /// <summary>
    /// Buffer struct
    /// </summary>
    protected class ImageInfo
    {
      /// <summary>
      /// Rect is in whatever units the subclass that draws the image expects.
      /// </summary>
      private RectangleF m_rect;
      private System.Drawing.Image m_image;
      private ACTION_IMG m_action_img;

      public RectangleF Rect { get { return m_rect; } set { m_rect = value; } }
      public System.Drawing.Image Image { get { return m_image; } set { m_image = value; } }

      /// <summary>
      /// Re-encodes the image in its original format each time it is read. ToArray returns only the
      /// bytes written.
      /// </summary>
      public Byte[] BytesImg
      {
        get
        {
          using (System.IO.MemoryStream _ms_cache = new System.IO.MemoryStream())
          {
            // Fails if the image's raw format cannot be used for encoding; the stream is disposed
            // as soon as the bytes are taken.
            m_image.Save(_ms_cache, m_image.RawFormat);
            return _ms_cache.ToArray();
          }
        }
      }

      public ACTION_IMG ActionImg { get { return m_action_img; } set { m_action_img = value; } }
    }

    // Fields to fill
    protected Dictionary<String, String> m_fields;

    // Images to fill
    protected DataTable m_images;

    // Stream target
    protected Stream m_stream_target;

    // Stream template
    protected Stream m_stream_template;

    // Has the template modifications?
    protected Boolean m_changed;

    // Path to template
    protected String m_path_template;

    public Template()
    {
      m_stream_template = null;

      m_stream_target = null;

      m_fields = new Dictionary<string, string>();

      // One row per image: page number, ImageInfo object, and an Action column whose default is
      // NONE.
      m_images = new DataTable();
      m_images.Columns.Add("NumPage", Type.GetType("System.Int32"));
      m_images.Columns.Add("Image", Type.GetType("System.Object"));
      // SetImage and SetScaleImage add only two values, so this column keeps its default; the
      // action actually used is the one stored on ImageInfo.
      m_images.Columns.Add("Action", Type.GetType("System.Int16")).DefaultValue = (Int16)ACTION_IMG.NONE;

      m_changed = false;

      m_path_template = "";
    }

    public void SetField(String FieldName, String FieldValue)
    {
      // Any setter marks the template dirty, so the next Show, SaveAs or GetStream refills it.
      m_changed = true;

      // The indexer overwrites, so setting the same field twice keeps only the last value.
      m_fields[FieldName] = FieldValue;
    }

    public void SetImage(Byte[] ImageBytes, Rectangle Rect)
    {
      ImageInfo _ib = new ImageInfo();
      // The MemoryStream is left open, as Image.FromStream needs its stream for as long as the
      // image lives.
      _ib.Image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(ImageBytes));
      _ib.Rect = Rect;
      
      m_changed = true;

      // First page
      m_images.Rows.Add(1, _ib);
    }

    public void SetScaleImage(Byte[] ImageBytes, RectangleF Rect)
    {
      ImageInfo _ib = new ImageInfo();
      _ib.Image = System.Drawing.Image.FromStream(new System.IO.MemoryStream(ImageBytes));
      _ib.Rect = Rect;
      // Marks the image for scaling to the rectangle while keeping its aspect ratio.
      _ib.ActionImg = ACTION_IMG.SCALE_TO_FIT;

      m_changed = true;

      // First page
      m_images.Rows.Add(1, _ib);
    }

    public virtual void Show() { }
    public virtual void Print() { }
    public virtual void SaveAs(String FileName) { }
    public virtual void Close() { }
    public virtual Boolean Fill() { return false; }
    public virtual List<String> Fields() { return null; }
    public virtual Stream GetStream()  { return null; }

    public static Template Create(String FileNameTemplate)
    {
      // The extension match ignores case; unlisted extensions return null.
      switch (Path.GetExtension(FileNameTemplate).ToUpper())
      {
        case ".PDF":
          return new TemplatePDF(FileNameTemplate);

        case ".DOTX":
        case ".DOT":
          {
            TemplateWord _w = new TemplateWord(FileNameTemplate);
          }
          break;
      }

      return null;
    }

    /// <summary>
    /// The caller's stream becomes the template directly, and Close on the template closes it.
    /// </summary>
    public static Template Create(MemoryStream MemoryStream, TYPE_TEMPLATE Type)
    {
      switch (Type)
      {
        case TYPE_TEMPLATE.PDF:
          return new TemplatePDF(MemoryStream);

        case TYPE_TEMPLATE.WORD:
          {
            TemplateWord _w = new TemplateWord(MemoryStream);
          }
          break;

        case TYPE_TEMPLATE.EXCEL:
          return new TemplateExcel(MemoryStream);

        default:
          return null;
      }

      return null;
    }

    public static void Save(Stream StreamFile, String FileName)
    {
      FileStream _file;
      Byte[] _buffer;
      Int32 _count;

      _buffer = new Byte[8192];
      _file = File.Create(FileName);

      // Rewinds so the whole stream is written whatever its current position; the stream must be
      // seekable. File.Create overwrites any existing file.
      StreamFile.Position = 0;
      while ((_count = StreamFile.Read(_buffer, 0, _buffer.Length)) > 0)
      {
        _file.Write(_buffer, 0, _count);
      }
      _file.Flush();
      _file.Close();
    }

    protected void SetMemoryStreamTemplate(Stream TemplateStream)
    {
      m_stream_template = TemplateStream;
    }

    protected void SetFileNameTemplate(String TemplateFileName)
    {
      m_path_template = TemplateFileName;
    }

    public static MemoryStream CopyToMemory(Stream Input)
    {
      Byte[] _buffer;
      MemoryStream _output;
      Int32 _count;

      _buffer = new Byte[8192];
      _output = new MemoryStream();

      // Input is rewound and must be seekable; the output is rewound so callers can read it at
      // once.
      Input.Position = 0;
      while ((_count = Input.Read(_buffer, 0, _buffer.Length)) > 0)
      {
        _output.Write(_buffer, 0, _count);
      }
      _output.Position = 0;

      return _output;
    }

  } // Template
} // WELVOLIA.Common
