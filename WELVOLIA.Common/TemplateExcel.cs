/*
 * Fills a spreadsheet template with field values and pictures and exposes the result as a stream.
 * Fill copies the template to a temporary file and opens it with SpreadsheetGear. It writes each
 * field into the cell its key names and adds each image at its rectangle. It then saves the file
 * and reopens it as the target stream. GetStream refills only when the changed flag is set and
 * then copies the target into memory.
 */
using System;
using System.IO;
using System.Data;
using System.Runtime.InteropServices;
using System.Threading;

namespace WELVOLIA.Common
{
  public class TemplateExcel : Template
  {
    #region Members

    SpreadsheetGear.IWorkbook m_workbook;
    SpreadsheetGear.IWorksheet m_worksheet;

    private String m_current_xls;

    #endregion

    #region Constructors

    public TemplateExcel(MemoryStream TemplateExcel)
    {
      this.SetMemoryStreamTemplate(TemplateExcel);
      m_current_xls = "";
    }

    public TemplateExcel()
    {
      m_current_xls = "";
    }
    #endregion

    #region Public methods

    public override Boolean Fill()
    {
      try
      {
        String _filePath_tmp;
        String[] _field_value;
        String _temp_path;

        // GetTempFileName creates an empty file and returns its full path, so Combine keeps that
        // path unchanged. The template extension is appended to name a second file.
        _filePath_tmp = Path.Combine(Path.GetTempPath(), Path.GetTempFileName() + m_template_ext);
        Save(m_stream_template, _filePath_tmp);

        if (this.m_workbook != null)
        {
          // Closes a workbook left open by an earlier fill before opening the new one.
          Dispose();
        }

        m_workbook = SpreadsheetGear.Factory.GetWorkbook(_filePath_tmp);
        m_worksheet = m_workbook.Worksheets[0];
        SpreadsheetGear.IWorksheetWindowInfo wi = m_worksheet.WindowInfo;

        wi.ColumnToPoints(1.5);
        wi.RowToPoints(1.5);
        if (m_worksheet == null) return false;

        String _value_str;
        foreach (String _key in m_fields.Keys)
        {
          _value_str = "";
          // Splits on CRLF, LF or a literal backslash-n. With more than one piece, every piece,
          // the last included, gets a trailing newline: "a\nb" becomes a, newline, b, newline.
          _field_value = m_fields[_key].Split(new String[] { "\r\n", "\n", "\\n" }, StringSplitOptions.None);

          foreach (String _value in _field_value)
          {
            _value_str += _value + (_field_value.Length == 1 ? "" : Environment.NewLine) ;
          }
           
          // The field key is used as the cell address, so each key must name a valid range.
          m_worksheet.Cells[_key].Value = _value_str; 
        }

        Template.ImageInfo _pictureinfo;
        // Images are added in NumPage order, each one (SetImage's or SetScaleImage's) fitted to its
        // rectangle. Any other action stops the fill and returns false.
        foreach (DataRow _dr in m_images.Select("", "NumPage"))
        {
          _pictureinfo = (Template.ImageInfo)_dr["Image"];

          switch (_pictureinfo.ActionImg)
          {
            case Template.ACTION_IMG.ADD:
            case Template.ACTION_IMG.SCALE_TO_FIT:
              m_worksheet.Shapes.AddPicture(_pictureinfo.BytesImg,
                                         _pictureinfo.Rect.X,
                                         _pictureinfo.Rect.Y,
                                         _pictureinfo.Rect.Width,
                                         _pictureinfo.Rect.Height);
              break;

            default:
              return false;              
          }        
        }

        _temp_path = Path.GetTempPath();
        if (!Directory.Exists(_temp_path))
        {
          Directory.CreateDirectory(_temp_path);
        }
        // Saves back to the temporary file the workbook was opened from, and closes it before that
        // file is reopened for reading.
        m_workbook.Save();
        m_workbook.Close();

        // The target stream stays open on the temporary file; GetStream copies from it.
        m_stream_target = File.OpenRead(_filePath_tmp);

        return true; 
      }
      catch (Exception ex)
      {
        Bralavia.Logger.Log.Exception(ex);
        return false;
      }
    }
    
    public override Stream GetStream()
    {
      Boolean _ret = true;
      MemoryStream _stream_ret = null;

      // When nothing has changed, the target from the last fill is copied again.
      if (m_changed)
      {
        _ret = this.Fill();
      }

      if (_ret)
      {
        _stream_ret = CopyToMemory(m_stream_target);
      }

      return _stream_ret;
    }

    #endregion

    #region Private methods

    private void CheckCurrentXls()
    {
      if (m_changed)
      {
        Fill();

        m_current_xls = Path.Combine(Path.GetTempPath(), Path.GetTempFileName() + ".xlsx");
        Save(m_stream_target, m_current_xls);
        m_changed = false;
      }
    }

    private static void ReleaseComObject(Object Obj)
    {
      try
      {
        int count;
        if (Obj != null)
        {
          do
          {
            // ReleaseComObject returns the remaining reference count; looping until zero releases
            // every reference held by the wrapper.
            count = Marshal.ReleaseComObject(Obj);
          } while (count > 0);
        }
        Obj = null;
      }


      catch
      {
        Obj = null;
      }
    }

    private void CheckCurrentDocument()
    {
      if (m_changed)
      {
        Fill();
        m_changed = false;
      }
    }

    public void Dispose()
    {
      Thread.CurrentThread.CurrentCulture = Thread.CurrentThread.CurrentCulture;
      try
      {
        if (this.m_workbook != null)
        {
          this.m_workbook.Close();
        }
      }
      catch
      {
        throw;
      }
      finally
      {
        // Cleared even when Close throws, so a later Fill will not close the same workbook again.
        this.m_worksheet = null;
        this.m_workbook = null;
      }
    }
    #endregion
  }
}
