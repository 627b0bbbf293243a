/*
 * Fills PDF forms with iTextSharp from the fields and images collected by Template. The filled
 * result lives in an in-memory target stream. Fill rebuilds that target from the template each
 * time m_changed is set; Show, Print, SaveAs and GetStream call Fill first when needed.
 * RotateAllPage and Merge then rewrite the target in place and clear m_changed, so later calls use
 * their result instead of refilling. Show and Print go through a temp file opened by the shell
 * with the program associated with .pdf.
 */
using iTextSharp.text;
using iTextSharp.text.pdf;
using Microsoft.Win32;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using WELVOLIA.Common.TITA;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class TemplatePDF : Template
  {
    public const float CM_TO_POINTS = 28.346457f;     // 28.34645669291339
    public const float CM_TO_INCH = 0.39370078f;      // 0.39370078740157
    public const float INCH_TO_POINTS = 72f;

    /// <summary>
    /// Path of the last file written by SaveAs or by the temp save; Show and Print open this path.
    /// </summary>
    String m_current_pdf;

    public TemplatePDF(String TemplatePDF)
      : base()
    {
      FileStream _file_stream;

      // The file is copied into memory and closed, so it is not held open for the object's
      // lifetime.
      _file_stream = new FileStream(TemplatePDF, FileMode.Open, FileAccess.Read);
      MemoryStream _ms = CopyToMemory(_file_stream);
      SetMemoryStreamTemplate(_ms);

      _file_stream.Close();

      m_current_pdf = "";
    }

    public TemplatePDF(MemoryStream TemplatePDF)
      : base()
    {
      SetMemoryStreamTemplate(TemplatePDF);

      m_current_pdf = "";
    }

    public override void Show()
    {
      Process _proc;

      // Refills and writes a temp file only if there are pending changes; otherwise the last saved
      // path is reused.
      CheckCurrentPdf();

      // Nothing to show when the fill failed, or when nothing was ever set or saved.
      if (String.IsNullOrEmpty(m_current_pdf))
      {
        return;
      }

      _proc = new Process();
      _proc.StartInfo.WindowStyle = ProcessWindowStyle.Maximized;
      // The file name goes to the shell, which opens it with the associated viewer.
      _proc.StartInfo.FileName = m_current_pdf;
      _proc.Start();
    }

    public override void Print()
    {
      CheckCurrentPdf();

      if (String.IsNullOrEmpty(m_current_pdf))
      {
        return;
      }

      ProcessStartInfo _procStartInfo = new ProcessStartInfo();
      // The print verb asks the associated viewer to print the file without showing it.
      _procStartInfo.Verb = "Print";
      _procStartInfo.FileName = m_current_pdf;
      _procStartInfo.CreateNoWindow = true;
      _procStartInfo.WindowStyle = ProcessWindowStyle.Hidden;
      
      Process _process = new Process();
      _process.StartInfo = _procStartInfo;
      Boolean _started = _process.Start();
      // Gives the viewer a second to submit the print job before its window is asked to close.
      // No process is attached when the shell hands the file to a viewer already running.
      Thread.Sleep(1000);
      if (_started && !_process.HasExited)
      {
        _process.WaitForInputIdle();
        _process.CloseMainWindow();
        _process.Close();
      }
    }

    public override void SaveAs(String FileName)
    {
      Boolean _filled;

      _filled = true;

      // Without pending changes, this writes the target from the last fill, rotation or merge.
      if (m_changed)
      {
        _filled = Fill();
      }

      if (_filled)
      {
        Save(m_stream_target, FileName);
        m_current_pdf = FileName;
        m_changed = false;
      }
    }

    public override bool Fill()
    {
      AcroFields _form;
      PdfReader _read_pdf;
      PdfStamper _stamp_pdf;
      Boolean _filled;

      _read_pdf = null;
      _stamp_pdf = null;
      _filled = false;

      try
      {
        // Rewinds the template so it can be read again on each fill.
        m_stream_template.Position = 0;

        _read_pdf = new PdfReader(m_stream_template);

        // A fresh target on every fill, so the previous result is discarded.
        m_stream_target = new MemoryStream();
        _stamp_pdf = new PdfStamper(_read_pdf, m_stream_target);

        // Makes the viewer-independent appearance match the new values, which matters once the
        // form is flattened.
        _stamp_pdf.AcroFields.GenerateAppearances = true; 

        _form = _stamp_pdf.AcroFields;

        foreach (String _key in m_fields.Keys)
        {
          // Null values are skipped, so those fields keep whatever the template holds.
          if (m_fields[_key] != null)
          {
            String _formated_str;
            _formated_str = "";
            // Splits on CRLF, LF and the two-character text backslash-n. Example: "A\nB" becomes
            // "A" + NewLine + "B" + NewLine, so multi-line values end with a line break, while
            // single-line values are unchanged.
            String[] _dvd_str_end = m_fields[_key].Split(new string[] { "\r\n", "\n", "\\n" }, StringSplitOptions.None);
            foreach (String _end in _dvd_str_end)
            {
              _formated_str += _end + ((_dvd_str_end.Length == 1) ? "" : Environment.NewLine);
            }
            _form.SetField(_key, _formated_str);
          }
        }

        #region Images

        {
          Int32 _first_page;
          PdfContentByte _pdf_content;
          ImageInfo _image_info;
          DataRow[] _rows;
          Int32 _nw_new_height;
          Int32 _nw_new_width;

          _first_page = 0;
          _pdf_content = null;

          // Sorted by page so the over-content layer is fetched once per page.
          _rows = m_images.Select("", "NumPage");
          foreach (DataRow _dr in _rows)
          {
            // Starts at 0, which matches no page, so the first row always loads its page layer;
            // the boxed Int32 compares by value.
            if (!_first_page.Equals(_dr["NumPage"]))
            {
              _first_page = (Int32)_dr["NumPage"];
              _pdf_content = _stamp_pdf.GetOverContent(_first_page);
            }

            _image_info = (ImageInfo)_dr["Image"];
            Image _img = null;

            switch (_image_info.ActionImg)
            {
              // Rect is used as points: the image is scaled to fit inside it and centred.
              case ACTION_IMG.NONE:
                {
                  _img = Image.GetInstance(_image_info.BytesImg);
                  _img.ScaleToFit(_image_info.Rect.Width, _image_info.Rect.Height);
                  _img.SetAbsolutePosition(_image_info.Rect.X + ((_image_info.Rect.Width - _img.ScaledWidth) / 2),
                                           _image_info.Rect.Y + ((_image_info.Rect.Height - _img.ScaledHeight) / 2));
                }
                break;

              case ACTION_IMG.SCALE_TO_FIT:
                {
                  // Image.Width1 & Height1 are always 0, use .NET for the time being.
                  int _dpi_x = 0;
                  int _dpi_y = 0;
                  float _img_w;
                  float _img_h;
                  float _factor_1;
                  float _factor_2;

                  _img = Image.GetInstance(_image_info.BytesImg);
                  // iTextSharp reports 0 DPI when the file has none; GDI+ resolution is used
                  // instead.
                  _dpi_x = _img.DpiX;
                  if (_dpi_x == 0)
                  {
                    _dpi_x = (int)_image_info.Image.HorizontalResolution;
                  }
                  _dpi_y = _img.DpiY;
                  if (_dpi_y == 0)
                  {
                    _dpi_y = (int)_image_info.Image.VerticalResolution;
                  }

                  // Natural size in points. Example: 300 px at 150 dpi is 2 inches, which is 144
                  // pt.
                  _img_w = _img.Width / _dpi_x * INCH_TO_POINTS;
                  _img_h = _img.Height / _dpi_y * INCH_TO_POINTS;

                  // Rect size is taken in centimetres here. Example: a 4 cm width is about 113.4
                  // pt, giving a factor of 113.4/144 = 0.7875. A factor never exceeds 1, so images
                  // are shrunk but never enlarged.
                  _factor_1 = (Single)Math.Min(1.0f, _image_info.Rect.Width * CM_TO_POINTS / _img_w);
                  _factor_2 = (Single)Math.Min(1.0f, _image_info.Rect.Height * CM_TO_POINTS / _img_h);

                  // The smaller factor is applied to both sides, so the aspect ratio is kept.
                  _factor_1 = (Single)Math.Min(_factor_1, _factor_2);

                  _img.ScaleToFit(_img_w * _factor_1, _img_h * _factor_1);
                  _img.SetAbsolutePosition(_image_info.Rect.X + ((_image_info.Rect.Width - _img.ScaledWidth) / 2),
                                           _image_info.Rect.Y + ((_image_info.Rect.Height - _img.ScaledHeight) / 2));
                }
                break;

              default:
                // An unknown action aborts the fill; the finally block still closes the reader and
                // stamper.
                return false;
            }

            _pdf_content.AddImage(_img);
          }
        }

        #endregion

        // Turns the fields into static page content, so the output is no longer an editable form.
        _stamp_pdf.FormFlattening = true;
        // Must be set before the stamper closes in finally; otherwise closing it would also close
        // m_stream_target.
        _stamp_pdf.Writer.CloseStream = false;

        _filled = true;
        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return false;
      }
      finally
      {
        if (_stamp_pdf != null)
        {
          // Closing the stamper is what writes the filled PDF into the target stream.
          _stamp_pdf.Close();
        }

        if (_read_pdf != null)
        {
          _read_pdf.Close();
        }

        // Cleared only after a completed fill, so a failed Fill leaves the flag as it was.
        m_changed = m_changed && !_filled;
      }
    }

    /// <summary>
    /// Lists field names from the unfilled template; returns null on failure.
    /// </summary>
    public override List<string> Fields()
    {
      List<String> _list_fields;
      PdfReader _read_pdf;

      _read_pdf = null;

      try
      {
        m_stream_template.Position = 0;

        _read_pdf = new PdfReader(m_stream_template);

        _list_fields = new List<string>();

        foreach (KeyValuePair<String, iTextSharp.text.pdf.AcroFields.Item> _item in _read_pdf.AcroFields.Fields)
        {
          _list_fields.Add(_item.Key);
        }

        return _list_fields;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);

        return null;
      }
      finally
      {
        if (_read_pdf != null)
        {
          _read_pdf.Close();
        }
      }
    }

    public override Stream GetStream()
    {
      Boolean _filled;
      MemoryStream _target;

      _filled = true;
      _target = null;

      if (m_changed)
      {
        _filled = Fill();
      }

      if (_filled)
      {
        // Returns a copy, so a caller closing it does not affect the internal target; returns null
        // if the fill failed.
        _target = CopyToMemory(m_stream_target);
      }

      return _target;
    }

    public override void Close()
    {
      if (m_stream_target != null)
      {
        m_stream_target.Close();
      }

      // This may be the stream passed to the MemoryStream constructor, which is closed too.
      if (m_stream_template != null)
      {
        m_stream_template.Close();
      }
    }

    public static Boolean ApplicationAvailable()
    {
      // Verify if itextsharp.dll is present
      if (!File.Exists(Path.Combine(Path.GetDirectoryName(Application.ExecutablePath), "itextsharp.dll")))
      {
        return false;
      }

      // Verify if can display a PDF
      try
      {
        // Must be associated .pdf with a program.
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

    /// <summary>
    /// Rotate to 90 Degrees every Page in the PDF
    /// </summary>
    public void RotateAllPage()
    {
      PdfReader _pdf_readed;
      PdfStamper _pdf_modified;
      int _intDeg;
      MemoryStream _pdf_output;

      try
      {
        // Works on the filled target, so a fill, rotation or merge must have happened before this
        // call; otherwise the exception is logged.
        m_stream_target.Position = 0;

        _pdf_readed = new PdfReader(m_stream_target);
        _pdf_output = new MemoryStream();
        _pdf_modified = new PdfStamper(_pdf_readed, _pdf_output);

        // Last version works for only 1 Page PDF Documents
        PdfDictionary _page_dic = _pdf_readed.GetPageN(1);
        _intDeg = 90;
        PdfNumber _a_number = _page_dic.GetAsNumber(PdfName.Rotate);
        if (_a_number != null)//If page already has a rotation, then add that value to your increment
        {
          // Adds to any existing rotation. Example: 270 + 90 = 360, which wraps to 0.
          _intDeg += _a_number.IntValue;
          _intDeg %= 360; //You cannot increment more than 360 degrees.
        }
        _page_dic.Put(PdfName.Rotate, new PdfNumber(_intDeg));
        _pdf_modified.FormFlattening = true;
        _pdf_modified.Writer.CloseStream = false;
        _pdf_modified.Close();

        // Clearing m_changed keeps a later Show or SaveAs from refilling and losing the rotation.
        m_stream_target = new MemoryStream(_pdf_output.ToArray());
        m_changed = false;

      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    /// <summary>
    /// Merge memoryStream param to current memoryStream 
    /// </summary>
    /// <param name="MemoryStream"></param>
    /// <returns></returns>
    public Boolean Merge(MemoryStream MemoryStream)
    {
      List<byte[]> _list_output_files = new List<byte[]>();
      try
      {
        PdfReader _pdf_reader = null;
        // The current target must be a MemoryStream; its pages come first, followed by those of
        // the argument.
        _list_output_files.Add(((MemoryStream)m_stream_target).ToArray());
        _list_output_files.Add(MemoryStream.ToArray());

        using (MemoryStream _pdf_output_file = new MemoryStream())
        {
          Document _doc = new Document();
          PdfSmartCopy _output_file = new PdfSmartCopy(_doc, _pdf_output_file);
          _doc.Open();
          for (int _index_documents = 0; _index_documents < _list_output_files.Count; _index_documents++)
          {
            _pdf_reader = new PdfReader(_list_output_files[_index_documents]);
            PdfImportedPage _imported_page;
            // iTextSharp page numbers start at 1, so the loop runs from 1 to NumberOfPages.
            for (int _index_page = 1; _index_page < _pdf_reader.NumberOfPages + 1; _index_page++)
            {
              _imported_page = _output_file.GetImportedPage(_pdf_reader, _index_page);
              _output_file.AddPage(_imported_page);
              //Free memory
              _output_file.FreeReader(_pdf_reader);
            }
          }
          if (_pdf_reader != null)
          {
            _pdf_reader.Close();
          }

          _output_file.Close();
          _doc.Close();

          _list_output_files.Clear();
          m_stream_target.Dispose();

          // The merged document replaces the target, and the flag is cleared so it is not
          // overwritten by a refill.
          m_stream_target = new MemoryStream(_pdf_output_file.ToArray());
          m_changed = false;

        }

        return true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
      return false;
    }

    /// <summary>
    /// Used when merge contents to set as non-saved change
    /// </summary>
    public void SetIsChangedOff()
    {
      // Keeps the next Show, Print, SaveAs or GetStream from refilling over content placed in the
      // target by other means.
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
        // Save in TempPath
        m_current_pdf = Path.Combine(Path.GetTempPath(), Path.GetTempFileName() + ".pdf");
        Template.Save(m_stream_target, m_current_pdf);
        m_changed = false;
      }
    }

    private static Boolean IsAssociated(String Extension)
    {
      try
      {
        RegistryKey _rkey;

        // Only checks that the extension key exists under HKEY_CLASSES_ROOT; any error counts as
        // not associated.
        _rkey = Registry.ClassesRoot.OpenSubKey(Extension, false);
        if (_rkey != null)
        {
          return true;
        }

        return false;
      }
      catch (Exception _se)
      {
        return false;
      }
    }
  }
}
