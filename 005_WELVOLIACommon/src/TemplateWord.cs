/*
 * Renders a template through Word automation. Each instance starts its own Word application over
 * COM and records the template path, writing a stream template to a temporary .dotx first. Show,
 * Print and SaveAs first run Fill when fields have changed, then act on m_document whenever it is
 * set. GetStream saves to a temporary .docx, closes the document and reads the file back. Close
 * quits Word and releases every COM reference, unless the window has been shown, in which case
 * Word is left open.
 */
using System;
using System.IO;
using Microsoft.Office.Interop.Word;
using Microsoft.Win32;
using System.Reflection;
using System.Threading;
using System.Runtime.InteropServices;

namespace WELVOLIA.Common
{
  public class TemplateWord : Template
  {
    #region Members

    /// <summary>
    /// A separate Word process per instance, owned until Close quits it.
    /// </summary>
    private Application m_application_word;
    private Document m_document;
    /// <summary>
    /// Set by Show; from then on Close leaves Word running for the user.
    /// </summary>
    private Boolean m_showed;

    #endregion

    #region Constructor

    public TemplateWord(String TemplateWord)
    {
      m_application_word = new ApplicationClass();
      m_document = null;
      m_showed = false;

      SetFileNameTemplate(TemplateWord);
    }

    public TemplateWord(MemoryStream TemplateWord)
    {
      String _template_file;

      m_application_word = new ApplicationClass();
      m_document = null;
      m_showed = false;

      // Save the template MemoryStream to Word file
      _template_file = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetTempFileName() + ".dotx");
      // Writes the whole stream from position 0 to the temporary template path.
      Save(TemplateWord, _template_file);

      SetFileNameTemplate(_template_file);
    }

    #endregion // Constructor

    #region Public Methods

    public override void Show()
    {
      if (m_application_word != null)
      {
        CheckCurrentDocument();

        // After this, Close no longer quits Word.
        m_showed = true;
        m_application_word.Visible = true;
      }
    }
    public override void Print()
    {
      Object _obj_missing;
      
      CheckCurrentDocument();
      _obj_missing = System.Reflection.Missing.Value;

      if (m_document != null)
      {
        // Prints one copy of the current page in the background.
        Object _copies = "1";
        Object _pages = "1";
        Object _range = WdPrintOutRange.wdPrintCurrentPage;
        Object _item = WdPrintOutItem.wdPrintDocumentContent;
        Object _pages_type = WdPrintOutPages.wdPrintAllPages;
        Object _true = true;
        Object _false = false;
        
        m_document.PrintOut(ref _true,              // Background
                            ref _false,             // Append
                            ref _range,             // Range
                            ref _obj_missing,       // OutputFileName
                            ref _obj_missing,       // From
                            ref _obj_missing,       // To
                            ref _item,              // Item
                            ref _copies,            // Copies
                            ref _pages,             // Pages
                            ref _pages_type,        // PageType
                            ref _false,             // PrintToFile
                            ref _true,              // Collate
                            ref _obj_missing,       // ActivePrinterMacGX
                            ref _false,             // ManualDuplexPrint
                            ref _obj_missing,       // PrintZoomColumn
                            ref _obj_missing,       // PrintZoomRow
                            ref _obj_missing,       // PrintZoomPaperWidth
                            ref _obj_missing);      // PrintZoomPaperHeight
     
        // Background printing returns at once; the pause gives Word time to spool before the
        // caller carries on.
        System.Threading.Thread.Sleep(1000);
      }

    }
    public override void SaveAs(String FileName)
    {
      Object _misValue;

      CheckCurrentDocument();
      _misValue = System.Reflection.Missing.Value;

      if (m_document != null)
      {
        // Carries the target path; the save uses Word's default document format.
        Object _file_format = FileName;
        Object _wd_format = WdSaveFormat.wdFormatDocumentDefault;
        Object _lock_comments = _misValue;
        Object _password = _misValue;
        Object _add_to_recent = _misValue;
        Object _write_pwd = _misValue;
        Object _ro_pwd = _misValue;
        Object _read_only_rep = _misValue;
        Object _enbed_trues = _misValue;
        Object _save_back = _misValue;
        Object _save_form = _misValue;
        Object _rout = _misValue;
        Object _encoding = _misValue;
        Object _insert_lb_breaks = _misValue;
        Object _allow_sub_dir = _misValue;
        Object _locale = _misValue;

        m_document.SaveAs(ref _file_format, ref _wd_format,
                          ref _lock_comments, ref _password, ref _add_to_recent,
                          ref _write_pwd, ref _ro_pwd, ref _read_only_rep,
                          ref _enbed_trues, ref _save_back, ref _save_form,
                          ref _rout, ref _encoding, ref _insert_lb_breaks,
                          ref _allow_sub_dir, ref _locale);
      }
    }

    public override void Close()
    {
      // A shown Word window is left for the user to close.
      if (!m_showed)
      {
        Object _save_changes = WdSaveOptions.wdDoNotSaveChanges;
        Object _original_format = WdOriginalFormat.wdOriginalDocumentFormat;
        Object _route_document = false;

        CloseCurrentDocument();

        if (m_application_word != null)
        {
          // Make sure there are no pending COM reference. Because pending COM references causes the bug "word test doc not found".
          GC.Collect();
          // Also collects on a thread-pool thread so finalizers of lingering COM wrappers run.
          ThreadPool.QueueUserWorkItem(delegate
          {
            GC.WaitForPendingFinalizers();
            GC.Collect();
          });

          // To close the application Word, but without closing the window Word (bug cerrar ventana Word).
          ((_Application)m_application_word).Quit(ref _save_changes, ref _original_format, ref _route_document);
          ReleaseComObject(m_application_word);

          m_application_word = null;
        }
      }
    }

    public override Stream GetStream()
    {
      String _file_name;
      MemoryStream _stream;
      
      _stream = null;

      if (Fill())
      {
        _file_name = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetTempFileName() + ".docx");
        SaveAs(_file_name);
        
        // The document is closed before the file is read back.
        CloseCurrentDocument();

        _stream = CopyToMemory(new FileStream(_file_name, FileMode.Open));
        _stream.Position = 0;

        // Set so the next operation rebuilds the document that was just closed.
        m_changed = true;
      }

      return _stream;
    }
    #endregion // Public Methods


    #region Static methods

    /// <summary>
    /// Checks availability by starting and quitting a Word instance; any exception returns false.
    /// </summary>
    public static Boolean ApplicationAvailable()
    {
      Microsoft.Office.Interop.Word.Application _application;
      _application = null;

      Object _save_changes = WdSaveOptions.wdDoNotSaveChanges;
      Object _original_format = WdOriginalFormat.wdOriginalDocumentFormat;
      Object _route_document = false;

      try
      {
        _application = new ApplicationClass();
        if (_application == null)
        {
          return false;
        }

        _application.Quit(ref _save_changes, ref _original_format, ref _route_document);
        ReleaseComObject(_application);

        _application = null;
        return true;
      }
      catch
      {
        return false;
      }
    }
    #endregion


    #region Private Methods

    /// <summary>
    /// For each merge field, the first key found inside the field code's text is typed over the
    /// field using the result's font. Because this is a substring test, "Name" can match a field
    /// coded with "FullName", depending on dictionary order.
    /// </summary>
    private void ReplaceInFields(Fields WordFields)
    {
      Microsoft.Office.Interop.Word.Range _range;
      foreach (Microsoft.Office.Interop.Word.Field WordField in WordFields)
      {
        if (WordField.Type == WdFieldType.wdFieldMergeField)
        {
          _range = WordField.Code;
          foreach (String _key in m_fields.Keys)
          {
            if (_range.Text.Contains(_key))
            {
              WordField.Select();
              m_application_word.Selection.Font = WordField.Result.Font;

              m_application_word.Selection.TypeText(m_fields[_key]);
              break;
            }
          }
        }
      }
    }

    /// <summary>
    /// Closes without saving, releases all COM references and clears m_document.
    /// </summary>
    private void CloseCurrentDocument()
    {

      if (m_document != null)
      {
        // Make sure there are no pending COM reference. Because pending COM references causes the bug "word test doc not found".
        GC.Collect();
        ThreadPool.QueueUserWorkItem(delegate
        {
          GC.WaitForPendingFinalizers();
          GC.Collect();
        });

        // To close the document, but without closing the window Word (bug cerrar ventana Word).
        Object _save_changes = WdSaveOptions.wdDoNotSaveChanges;
        Object _original_format = WdOriginalFormat.wdOriginalDocumentFormat;
        Object _route_document = false;

        ((_Document)m_document).Close(ref _save_changes, ref _original_format, ref _route_document);
        ReleaseComObject(m_document);

        m_document = null;
      }
    }
    
    /// <summary>
    /// Fill's result is ignored and the flag is cleared either way.
    /// </summary>
    private void CheckCurrentDocument()
    {
      if (m_changed)
      {
        Fill();
        m_changed = false;
      }
    }

    /// <summary>
    /// Keeps releasing until the reference count reaches zero, so the wrapper holds no references
    /// left over from earlier calls.
    /// </summary>
    private static void ReleaseComObject(Object Obj)
    {
      try
      {
        if (Obj != null)
        {
          Int32 num;
          do
          {
            num = System.Runtime.InteropServices.Marshal.ReleaseComObject(Obj);
          } while (num > 0);

        }
        Obj = null;
      }
      catch
      {
        Obj = null;
      }
    }
    #endregion
  }

}
