/*
 * Writes the two barcode scripts from embedded resources into a given directory, as HtmlPrinter
 * does for its voucher folder. m_js_copied_path records each target path after a successful write.
 * A path is written again only if its file has since disappeared. Constructing a VoucherManager
 * replaces the shared print parameters and empties that list. PrintParameters and AuditInfo are
 * plain data holders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class VoucherManager
  {
    protected static PrintParameters m_print_parameters;

    // Paths where the js files have already been saved
    private static List<String> m_js_copied_path;

    public VoucherManager()
    {
      // These fields are static, so every new instance resets state shared by all instances.
      m_print_parameters = new PrintParameters();
      m_print_parameters.m_printing = false;
      m_print_parameters.m_pause = false;
      m_print_parameters.m_cancel = false;

      m_js_copied_path = new List<string>();
    } // VoucherManager

    // Checks if need to save a copy of the file in the desired directory
    public static void CreateJSFile(String Directory)
    {
      String _end_directory;
      StreamWriter _stream_writer;
      String[] _js_file_names;

      _js_file_names = new String[] { "barcode.js", 
                                      "barcode_small.js" };

      // Created on demand, so this static method works even if no instance was ever constructed.
      if (m_js_copied_path == null)
      {
        m_js_copied_path = new List<string>();
      }

      for (Int32 _index = 0; _index < _js_file_names.Length; _index++)
      {
        _stream_writer = null;

        _end_directory = Path.Combine(Directory, _js_file_names[_index]);

        // Written on the first use of a path in this process, or again when the file has been
        // deleted since.
        if (!m_js_copied_path.Contains(_end_directory) || !File.Exists(_end_directory))
        {
          try
          {

            _stream_writer = new StreamWriter(new FileStream(_end_directory, FileMode.Create, FileAccess.Write));

            _stream_writer.BaseStream.Seek(0, SeekOrigin.Begin);

            // Depends on the order of _js_file_names: index 0 is barcode.js and index 1 is
            // barcode_small.js.
            if (_index == 0) // barcode
            {
              _stream_writer.Write(WELVOLIA.Common.Resources.Resource.barcode);
            }
            else // barcode_small
            {
              _stream_writer.Write(WELVOLIA.Common.Resources.Resource.barcode_small);
            }

            // Recorded only after a write without exception, so a failed write is retried on the
            // next call.
            if (!m_js_copied_path.Contains(_end_directory))
            {
              m_js_copied_path.Add(_end_directory);
            }
          }
          catch (Exception _e)
          {
            Log.Exception(_e);
          }
          finally
          {
            if (_stream_writer != null)
            {
              _stream_writer.Close();
            }
          }
        }
      }
    }

    public class AuditInfo
    {
      public Int64 Id;
      public Int64 AccountId;
      public String OperationName;

      public AuditInfo()
      {
        Id = 0;
        AccountId = 0;
        OperationName = String.Empty;
      }

    }
  } // class VoucherManager

  public class PrintParameters
  {
    public Boolean m_printing;
    public Int32 m_current;
    public Int32 m_total;
    public Boolean m_pause;
    public Boolean m_cancel;
    public Boolean m_print_end;
    public String m_printer_name;
    public System.Drawing.Printing.PaperSize m_paper_size;
  }
} // namespace WELVOLIA.Common
