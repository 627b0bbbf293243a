/*
 * Uses Word through COM interop to turn a template into a filled document that can be shown,
 * printed, saved or returned as a stream. A Word application is started in each constructor, and
 * the document and visibility flag live in fields that every method shares. Show, Print and SaveAs
 * first call CheckCurrentDocument, which calls the inherited Fill when m_changed is set. GetStream
 * fills the template, saves the result to a temporary .docx file, closes the document, copies the
 * file into memory and sets m_changed so that the next call fills again. Close quits Word unless
 * Show has made it visible.
 */
using System;
using Microsoft.Office.Interop.Word;

namespace WELVOLIA.Common
{
  public partial class TemplateWord : Template
  {
    /// <summary>
    /// Created in each constructor; Close quits and releases it and then sets it to null.
    /// </summary>
    private ApplicationClass m_application_word;
    private Document m_document;
    /// <summary>
    /// Set by Show. Once it is true, Close returns at once and leaves Word and the document open
    /// for the user.
    /// </summary>
    private Boolean m_showed;

    #region Constructor
    public TemplateWord(String TemplateWord)
    {
      m_application_word = new ApplicationClass();
      m_document = null;
      this.m_showed = false;
      SetFileNameTemplate(TemplateWord);
    }

    public TemplateWord(System.IO.MemoryStream TemplateWord)
    {
      m_application_word = new ApplicationClass();
      m_document = null;
      this.m_showed = false;
      // GetTempFileName already returns a full path and creates that file, so Path.Combine returns
      // this second argument, and the template is written to that path with ".dotx" appended.
      String temNamePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetTempFileName() + ".dotx");
      Save(TemplateWord, temNamePath);
      SetFileNameTemplate(temNamePath);
    }
    #endregion

    #region OverrideMethods

    /// <summary>
    /// Show the document selected
    /// </summary>
    public override void Show()
    {
      if (m_application_word != null)
      {
        // GetStream closes the document it filled and sets m_changed, so the document must be
        // filled again before Word is shown.
        CheckCurrentDocument();

        this.m_showed = true;
        m_application_word.Visible = true;
      }
    }

    /// <summary>
    /// Print the document
    /// </summary>
    public override void Print()
    {
      CheckCurrentDocument();
      Object oMissing = System.Reflection.Missing.Value;

      if (m_document != null)
      {
        // Passed in PrintOut order: Background true, Append false, current-page range, document
        // content, one copy, pages "1", all page types, not to a file, collated and not manual
        // duplex.
        Object copies = "1";
        Object pages = "1";
        Object range = WdPrintOutRange.wdPrintCurrentPage;
        Object items = WdPrintOutItem.wdPrintDocumentContent;
        Object pageType = WdPrintOutPages.wdPrintAllPages;
        Object oTrue = true;
        Object oFalse = false;
        m_document.PrintOut(ref oTrue, ref oFalse, ref range, ref oMissing, ref oMissing, ref oMissing,
                            ref items, ref copies, ref pages, ref pageType, ref oFalse, ref oTrue,
                            ref oMissing, ref oFalse, ref oMissing, ref oMissing, ref oMissing, ref oMissing);

        // Background printing lets PrintOut return while the job is still spooling. This pause
        // gives it a second before later calls such as Close.
        System.Threading.Thread.Sleep(1000);
      }
    }


    public override void SaveAs(String FileName)
    {
      CheckCurrentDocument();
      Object oMissing = System.Reflection.Missing.Value;

      if (m_document != null)
      {
        Object oFileName = FileName;
        // Writes Word's default document format, which matches the ".docx" path that GetStream
        // builds.
        Object oFileFormat = WdSaveFormat.wdFormatDocumentDefault;
        Object oLockComments = oMissing;
        Object oPassword = oMissing;
        Object oAddToRecentFiles = oMissing;
        Object oWritePassword = oMissing;
        Object oReadOnlyRecommended = oMissing;
        Object oEmbedTrueTypeFonts = oMissing;
        Object oSaveNativePictureFormat = oMissing;
        Object oSaveFormsData = oMissing;
        Object oMissing1 = oMissing;
        Object oMappingPath = oMissing;
        Object oReadOnlyAuthenticationCredential = oMissing;
        Object oReadOnlyAuthenticationToken = oMissing;
        Object oInkAnnotationText = oMissing;
        Object oSaveFinalVersion = oMissing;

        m_document.SaveAs(ref oFileName, ref oFileFormat, ref oLockComments, ref oPassword,
                          ref oAddToRecentFiles, ref oWritePassword, ref oReadOnlyRecommended, ref oEmbedTrueTypeFonts,
                          ref oSaveNativePictureFormat, ref oSaveFormsData, ref oMissing1, ref oMappingPath,
                          ref oReadOnlyAuthenticationCredential, ref oReadOnlyAuthenticationToken, ref oInkAnnotationText, ref oSaveFinalVersion);
      }
    }

    public override void Close()
    {
      if (m_showed)
      {
        return;
      }

      Object oSaveChanges = WdSaveOptions.wdDoNotSaveChanges;
      Object oOriginalFormat = WdOriginalFormat.wdOriginalDocumentFormat;
      Object oRouteDocument = false;

      CloseCurrentDocument();

      if (m_application_word != null)
      {
        // Collects now, and again on a pool thread after finalizers have run. That work runs
        // alongside Quit below.
        System.GC.Collect();

        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((unused) =>
        {
          System.GC.WaitForPendingFinalizers();

          System.GC.Collect();
        }));
        m_application_word.Quit(ref oSaveChanges, ref oOriginalFormat, ref oRouteDocument);

        // Word is released here, so later Show calls skip their body because the field is null.
        ReleaseComObject(m_application_word);
        m_application_word = null;
      }
    }

    public override System.IO.Stream GetStream()
    {
      // If Fill returns false, nothing is saved and null is returned.
      if (Fill())
      {
        String temNamePath = System.IO.Path.Combine(System.IO.Path.GetTempPath(), System.IO.Path.GetTempFileName() + ".docx");
        SaveAs(temNamePath);
        // Closing the document first frees the saved file before FileStream opens it.
        CloseCurrentDocument();
        System.IO.MemoryStream memoryStream = CopyToMemory(new System.IO.FileStream(temNamePath, System.IO.FileMode.Open));
        memoryStream.Position = 0;
        // The document is now closed, so the next Show, Print or SaveAs fills it again.
        m_changed = true;

        return memoryStream;
      }
      return null;

    }
    /// <summary>
    /// Reports whether a Word instance can be created and quit. Any exception gives false.
    /// </summary>
    public static Boolean ApplicationAvailable()
    {
      ApplicationClass word;
      Object oSaveChanges = WdSaveOptions.wdDoNotSaveChanges;
      Object oOriginalFormat = WdOriginalFormat.wdOriginalDocumentFormat;
      Object oRouteDocument = false;


      try
      {
        word = new ApplicationClass();
        if (word == null)
        {
          return false;
        }
        word.Quit(ref oSaveChanges, ref oOriginalFormat, ref oRouteDocument);
        ReleaseComObject(word);
        word = null;

        return true;
      }
      catch
      {
        return false;
      }
    }

    #endregion

    #region Private Methods

    private void ReplaceInFields(Microsoft.Office.Interop.Word.Fields WordFields)
    {
      //
      // ONLY MERGE FIELDS WILL BE FILLED!
      //
      foreach (Microsoft.Office.Interop.Word.Field wordField in WordFields)
      {
        if (wordField.Type == WdFieldType.wdFieldMergeField)
        {
          Range wordRange = wordField.Code;
          // The first key found in the field code wins, in the order the keys are enumerated. For
          // example, with keys "Name" and "FullName", the code "MERGEFIELD FullName" contains
          // both, so the result depends on which key comes first.
          foreach (String key in m_fields.Keys)
          {
            if (wordRange.Text.Contains(key))
            {
              // Selecting the field and typing over it replaces the whole field with plain text in
              // the font of its displayed result.
              wordField.Select();
              m_application_word.Selection.Font = wordField.Result.Font;
              m_application_word.Selection.TypeText(m_fields[key]);

              break;
            }
          }
        }
      }
    }

    private void CloseCurrentDocument()
    {
      if (m_document != null)
      {
        System.GC.Collect();
        System.Threading.ThreadPool.QueueUserWorkItem(new System.Threading.WaitCallback((unused) =>
          {
           System.GC.WaitForPendingFinalizers();

           System.GC.Collect();
          }));

        Object oSaveChanges = WdSaveOptions.wdDoNotSaveChanges;
        Object oOriginalFormat = WdOriginalFormat.wdOriginalDocumentFormat;
        Object oRouteDocument = false;

        // Closes without saving, so only changes already written by SaveAs are kept.
        m_document.Close(ref oSaveChanges, ref oOriginalFormat, ref oRouteDocument);

        ReleaseComObject(m_document);
        m_document = null;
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

    private static void ReleaseComObject(Object Obj)
    {
      try
      {
        if (Obj != null)
        {
          // ReleaseComObject returns the remaining reference count. Repeating the call until it
          // reaches zero drops every reference the runtime wrapper holds.
          while (System.Runtime.InteropServices.Marshal.ReleaseComObject(Obj) > 0)
          {
            //
            // Execute it until count 0 is reached
            //
          }
        }
      }
      catch
      {
      }
      finally
      {
        Obj = null;
      }
    }

    #endregion
  }

}
