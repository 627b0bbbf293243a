/*
 * Fills PDF forms with iTextSharp. The template is kept in memory, and Fill stamps the field
 * values and images into a new in-memory target, then flattens the form. SaveAs and GetStream
 * refill only while m_changed is set. Show and Print do the same, then write the target to a
 * temporary file and hand it to the program the shell associates with .pdf. RotateAllPage and
 * Merge rework the filled target and clear m_changed, so they have to run after a Fill: a later
 * field or image change would rebuild the target from the template and drop their effect.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Diagnostics;
using System.Drawing;
using System.Data;
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using System.Windows.Forms;

namespace WELVOLIA.Common
{
  public class TemplatePDF : Template
  {
    /// <summary>
    /// Points per centimetre: 72 / 2.54 = 28.3465.
    /// </summary>
    public const Single CM_TO_POINTS = 28.346457F;
    /// <summary>
    /// Inches per centimetre: 1 / 2.54.
    /// </summary>
    public const Single CM_TO_INCH = 0.39370078F;
    /// <summary>
    /// PDF user space has 72 points per inch.
    /// </summary>
    public const Single INCH_TO_POINTS = 72;

    #region Members

    /// <summary>
    /// Path of the last file written by SaveAs or CheckCurrentPdf; empty means no file has been
    /// written yet.
    /// </summary>
    private String m_current_pdf;

    #endregion

    #region Constructor

    /// <summary>
    /// The file is read fully into memory and closed, so it is not held open after construction.
    /// </summary>
    public TemplatePDF(String TemplatePDF)
    {
      Stream _stream_template;
      FileStream _file_stream_template;

      _file_stream_template = new FileStream(TemplatePDF, FileMode.Open, FileAccess.Read);
      _stream_template = CopyToMemory(_file_stream_template);

      SetMemoryStreamTemplate(_stream_template);

      _file_stream_template.Close();

      m_current_pdf = "";
    }

    /// <summary>
    /// The caller's stream is used as is and will be closed by Close.
    /// </summary>
    public TemplatePDF(MemoryStream TemplatePDF)
    {
      SetMemoryStreamTemplate(TemplatePDF);
      m_current_pdf = "";
    }

    #endregion // Constructor

    #region Public Methods

    public override void Show()
    {
      Process _prs;
      ProcessStartInfo _prs_inf;

      // If nothing has changed, the previously written file is reused; if no file was ever
      // written, m_current_pdf stays empty and Show returns.
      CheckCurrentPdf();

      if (String.IsNullOrEmpty(m_current_pdf))
      {
        return;
      }

      _prs_inf = new ProcessStartInfo();
      _prs_inf.WindowStyle = ProcessWindowStyle.Maximized;
      // With no verb, the shell opens the file in the program associated with .pdf.
      _prs_inf.FileName = m_current_pdf;

      _prs = new Process();
      _prs.StartInfo = _prs_inf;
      _prs.Start();
    }

    public override void Print()
    {
      Process _prs;

      CheckCurrentPdf();

      if (String.IsNullOrEmpty(m_current_pdf))
      {
        return;
      }

      ProcessStartInfo _startInfo = new ProcessStartInfo();
      // The "Print" verb asks the associated viewer to print the file.
      _startInfo.Verb = "Print";
      _startInfo.FileName = m_current_pdf;
      _startInfo.CreateNoWindow = true;
      _startInfo.WindowStyle = ProcessWindowStyle.Hidden;

      _prs = new Process();
      _prs.StartInfo = _startInfo;
      Boolean _started = _prs.Start();

      // Waits a second before checking. If the viewer is still running, its main window is closed
      // once it is idle.
      System.Threading.Thread.Sleep(1000);
      if (_started && !_prs.HasExited)
      {
        _prs.WaitForInputIdle();
        _prs.CloseMainWindow();
        _prs.Close();
      }
    }

    public override void SaveAs(String FileName)
    {
      Boolean _flag;

      _flag = true;

      // Refills only when something changed; otherwise the last filled output is saved.
      if (m_changed)
      {
        _flag = Fill();
      }

      if (_flag)
      {
        Save(m_stream_target, FileName);

        // Later Show and Print calls reuse this file for as long as nothing changes.
        m_current_pdf = FileName;
        m_changed = false;
      }
    }

    public override Boolean Fill()
    {
      AcroFields _form;
      PdfReader _reader = null;
      PdfStamper _stamper = null;
      Boolean _filled = false;

      try
      {
        // Rewound because an earlier Fill or Fields call leaves the stream at its end.
        m_stream_template.Position = 0;
        _reader = new PdfReader(m_stream_template);

        // Each Fill writes into a fresh target that replaces the previous one.
        m_stream_target = new MemoryStream();
        _stamper = new PdfStamper(_reader, m_stream_target);
        // Generates appearances so the filled values remain visible once the form is flattened.
        _stamper.AcroFields.GenerateAppearances = true;
        AcroFields _af = _stamper.AcroFields;
        _form = _stamper.AcroFields;
        String _value;

        String[] _array_value;
        foreach (String _name_field in m_fields.Keys)
        {
          _value = "";
          
          // Splits on CRLF, on LF and on the literal two-character sequence backslash-n. Each part
          // is then followed by Environment.NewLine, so "A\nB" becomes "A", newline, "B", newline,
          // while a value with no break is kept as is.
          _array_value = m_fields[_name_field].Split(new String[] { "\r\n", "\n", "\\n"}, StringSplitOptions.None);
          
          foreach (String _par in _array_value)
          {
            _value = _value + _par + (_array_value.Length == 1 ? "" : System.Environment.NewLine);
          }
          // The result of SetField is ignored, so a name that is not in the form is skipped
          // silently.
          _af.SetField(_name_field, _value);
        }

        PdfContentByte _cb = null;

        Int32 _num_page = 0;
        iTextSharp.text.Image _img_source;
        
        iTextSharp.text.Rectangle _rect_img;

        // Rows are sorted by page so the over-content layer is fetched only when the page changes.
        // Because _num_page starts at 0, the first row always fetches its page.
        foreach (DataRow _row_img in m_images.Select("", "NumPage"))
        {
          // Equals on an Int32 compares values when the boxed cell holds an Int32.
          if (!_num_page.Equals(_row_img["NumPage"]))
          {
            _num_page = (Int32)_row_img["NumPage"];
            _cb = _stamper.GetOverContent(_num_page);
          }

          ImageInfo _img_item = ((ImageInfo)(_row_img["Image"]));

          switch (_img_item.ActionImg)
          {
            // In this case the rectangle is in points. The image is fitted keeping its aspect
            // ratio and centred, e.g. a square image in a 100x50 rect becomes 50x50 at X+25, Y.
            case ACTION_IMG.NONE:
              _img_source = iTextSharp.text.Image.GetInstance(_img_item.BytesImg);
              _img_source.ScaleToFit(_img_item.Rect.Width, _img_item.Rect.Height);
              _img_source.SetAbsolutePosition(_img_item.Rect.X + (_img_item.Rect.Width - _img_source.ScaledWidth) / 2, _img_item.Rect.Y + (_img_item.Rect.Height - _img_source.ScaledHeight) / 2);
              break;
            case ACTION_IMG.SCALE_TO_FIT:
               // In this case the rectangle is in centimetres, and the image is never enlarged
               // beyond its natural size.
               Int32 _img_dpi_x;
               Int32 _img_dpi_y;
  
               Single _img_width;
               Single _img_height;

               Single _scale;
               Single _scale_height;
               Single _scale_width;

               _img_source = iTextSharp.text.Image.GetInstance(_img_item.BytesImg);
               // When the image header carries no DPI, the resolution reported by System.Drawing
               // is used instead.
               _img_dpi_x = _img_source.DpiX;
               if (_img_dpi_x == 0)
               {
                 _img_dpi_x = (Int32)_img_item.Image.HorizontalResolution; 
               }

               _img_dpi_y = _img_source.DpiY;
               if (_img_dpi_y == 0)
               {
                 _img_dpi_y = (Int32)_img_item.Image.VerticalResolution;  
               }

               // Natural size in points, e.g. 300 px at 150 dpi is 2 in, or 144 pt.
               _img_width = _img_source.Width / _img_dpi_x * INCH_TO_POINTS;
               _img_height = _img_source.Height / _img_dpi_y* INCH_TO_POINTS;

               // Limit 100% and MAX Width and Heigth
               _scale_width = Math.Min(((Single)(1.0)), (_img_item.Rect.Width * CM_TO_POINTS) / _img_width);
               // A single factor, min(1, width fit, height fit), keeps the aspect ratio. Example:
               // a 4x2 cm rect is 113.4x56.7 pt; for a 144x144 pt image the fits are 0.7875 and
               // 0.394, so the image becomes 56.7x56.7 pt.
               _scale_height = Math.Min(Math.Min(((Single)(1.0)), (_img_item.Rect.Height * CM_TO_POINTS) / _img_height), _scale_width);
               _img_source.ScaleToFit(_img_width * _scale_height, _img_height * _scale_height);
	             // Centred horizontally. Vertically, the image's top edge meets the rect's top,
	             // since PDF y grows upward: Y + rect height - image height.
	             _img_source.SetAbsolutePosition(_img_item.Rect.X * CM_TO_POINTS + ((_img_item.Rect.Width * CM_TO_POINTS) - _img_width * _scale_height) / 2, _img_item.Rect.Y * CM_TO_POINTS + (_img_item.Rect.Height * CM_TO_POINTS) - _img_height * _scale_height);
               break;
            default:
              // An unknown action stops the fill. The finally block still closes the stamper and
              // leaves m_changed set.
              return false;
          }
          _cb.AddImage(_img_source);
        }

        // Flattening turns the filled fields into static page content.
        _stamper.FormFlattening = true;
        // Keeps the target open when the stamper is closed in finally, so Save and CopyToMemory
        // can still read it.
        _stamper.Writer.CloseStream = false;

        _filled = true;
        return true;
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);
        return false;
      }
      finally
      {
        if (_stamper != null)
        {
          // Closing the stamper is what writes the finished PDF into the target.
          _stamper.Close();
        }

        if (_reader != null)
        {
          _reader.Close();
        }

        // Cleared only after a completed fill, so a failed Fill leaves the flag as it was.
        m_changed = m_changed && !_filled;
      }
    }

    /// <summary>
    /// Lists the field names of the template, not of the filled output; returns null on any error.
    /// </summary>
    public override List<String> Fields()
    {
      List<String> _list_fields;
      PdfReader _reader = null;

      try
      {
        m_stream_template.Position = 0;
        _reader = new PdfReader(m_stream_template);

        _list_fields = new List<String>();

        foreach (KeyValuePair<String, AcroFields.Item> _kv in _reader.AcroFields.Fields)
        {
          _list_fields.Add(_kv.Key);
        }

        return _list_fields;
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);

        return null;
      }
      finally
      {
        if (_reader != null)
        {
          _reader.Close();
        }
      }
    } // Fields

    /// <summary>
    /// Returns a copy, so the caller may dispose it without touching the target.
    /// </summary>
    public override Stream GetStream()
    {
      Boolean _flag;
      MemoryStream _stream;

      _flag = true;
      _stream = null;

      if (m_changed)
      {
        _flag = Fill();
      }

      if (_flag)
      {
        _stream = CopyToMemory(m_stream_target);
      }

      return _stream;
    } // GetStream

    #endregion // Public Methods

    #region Protected Methods
    /// <summary>
    /// Once both streams are closed, Fill, GetStream and SaveAs can no longer use them.
    /// </summary>
    public override void Close()
    {
      if (m_stream_target != null)
      {
        m_stream_target.Close();
      }
      if (m_stream_template != null)
      {
        m_stream_template.Close();
      }
    }
    #endregion // DmProtected Methods

    #region Static Methods
    /// <summary>
    /// Requires itextsharp.dll beside the executable and a .pdf file-type key in the registry.
    /// </summary>
    public static Boolean ApplicationAvailable()
    {
      // Check exists assemblie ITextSharp
      if (!File.Exists(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "itextsharp.dll")))
      {
        return false;
      }

      // Check PDF file types associated with some program
      try
      {
        if (!IsAssociated(".pdf"))
        {
          return false;
        }

        return true;
      }
      catch
      {
        return false;
      }
    }
    #endregion // Static Methods
    
    #region RotatePage

    /// <summary>
    /// Changes only the /Rotate entry of page 1, adding 90 to any existing value modulo 360, e.g.
    /// 270 becomes 0 and no entry becomes 90. It works on the filled target, so a Fill must have
    /// run first, and it clears m_changed so a later save does not refill and lose the rotation.
    /// </summary>
    public void RotateAllPage()
    {
      iTextSharp.text.pdf.PdfStamper _ps;
      iTextSharp.text.pdf.PdfDictionary _dict;
      MemoryStream _mem;
      PdfReader _pdf;
      
      Int32 _rotation;

      try
      {
        m_stream_target.Position = 0;
        _pdf = new PdfReader(m_stream_target);
        _mem = new MemoryStream();

        _ps = new iTextSharp.text.pdf.PdfStamper(_pdf, _mem);

        _dict = _pdf.GetPageN(1);
        _rotation = 90;
        iTextSharp.text.pdf.PdfNumber rotate = _dict.GetAsNumber(iTextSharp.text.pdf.PdfName.ROTATE);
        if (rotate != null)
        {
          _rotation += rotate.IntValue;
          _rotation %= 360;
        }
        _dict.Put(iTextSharp.text.pdf.PdfName.ROTATE, new iTextSharp.text.pdf.PdfNumber(_rotation));

        _ps.FormFlattening = true;
        _ps.Writer.CloseStream = false;
        
        _ps.Close();
        // The rotated bytes become the new target.
        m_stream_target = new MemoryStream(_mem.ToArray());

        m_changed = false;
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);
      }
    } // RotateAllPage

    #endregion RotatePage

    #region MergePdf

    /// <summary>
    /// Appends every page of the given PDF after the pages of the current target, which must be a
    /// MemoryStream. PdfSmartCopy can share identical resources across pages. The merged result
    /// replaces the target and clears m_changed.
    /// </summary>
    public Boolean Merge(MemoryStream MemoryStream)
    {
      Document _doc;
      PdfWriter _pw;
      PdfImportedPage _impPage;
      PdfReader _pdf;
      MemoryStream _mem;
      List<Byte[]> _list_files;

      _list_files = new List<Byte[]>();

      try
      {
        _pdf = null;

        _list_files.Add(((MemoryStream)m_stream_target).ToArray());
        _list_files.Add(MemoryStream.ToArray());

        using (_mem = new MemoryStream())
        {
          _doc = new Document();
         
          _pw = new PdfSmartCopy(_doc, _mem);
          _doc.Open();

          for (int i = 0; i < _list_files.Count; i++)
          {
            _pdf = new PdfReader(_list_files[i]);
  
            for (int j = 1; j < _pdf.NumberOfPages + 1; j++)
            {
              _impPage = _pw.GetImportedPage(_pdf, j);

              ((PdfSmartCopy)_pw).AddPage(_impPage);
              
              // Provide this function with a PdfReader that was used to create an IImportedPage, 
              // notifying it that that PdfReader will not be used anymore
              _pw.FreeReader(_pdf);
            }
          }
          
          if (_pdf != null)
          {
            _pdf.Close();
          }
          // Closing the writer and the document finishes the output. ToArray still works on a
          // closed MemoryStream.
          _pw.Close();
          _doc.Close();

          _list_files.Clear();

          m_stream_target.Dispose();
          m_stream_target = new MemoryStream(_mem.ToArray());

          m_changed = false;
        }
        
        return true;
      }
      catch (System.Exception ex)
      {
        Log.Exception(ex);
      }

      return false;
    } // Merge

    #endregion MergePdf

    #region OtherFunctions

    /// <summary>
    /// Makes later calls use the existing target without refilling it from the template.
    /// </summary>
    public void SetIsChangedOff()
    {
      m_changed = false;
    }
    private void CheckCurrentPdf()
    {
      if (m_changed)
      {
        if (!Fill())
        {
          m_current_pdf = "";
          return;
        }
        // GetTempFileName creates an empty file and returns its full path. Adding ".pdf" gives a
        // second path the viewer recognises, and Combine returns that path unchanged because it is
        // already absolute.
        m_current_pdf = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetTempFileName() + ".pdf");
        Save(m_stream_target, m_current_pdf);
        m_changed = false;
      }
    }
    private static Boolean IsAssociated(String Extension)
    {
      try
      {
        // Only checks that a key for the extension exists under HKEY_CLASSES_ROOT.
        return Registry.ClassesRoot.OpenSubKey(Extension, false) != null;
      }
      catch (System.Exception)
      {
        return false;
      }
    }
    #endregion // Other functions
  }
}
