// Stand-in for Microsoft.Office.Interop.Word: the members TemplateWord names. Word is not
// installed, so new ApplicationClass() throws the COMException of a missing class, which
// TemplateWord.ApplicationAvailable turns into false.
using System;
using System.Collections;

namespace Microsoft.Office.Interop.Word
{
  public enum WdPrintOutRange
  {
    wdPrintAllDocument = 0,
    wdPrintSelection = 1,
    wdPrintCurrentPage = 2,
    wdPrintFromTo = 3,
    wdPrintRangeOfPages = 4
  } // WdPrintOutRange

  public enum WdPrintOutItem
  {
    wdPrintDocumentContent = 0
  } // WdPrintOutItem

  public enum WdPrintOutPages
  {
    wdPrintAllPages = 0,
    wdPrintOddPagesOnly = 1,
    wdPrintEvenPagesOnly = 2
  } // WdPrintOutPages

  public enum WdSaveFormat
  {
    wdFormatDocument = 0,
    wdFormatDocumentDefault = 16
  } // WdSaveFormat

  public enum WdSaveOptions
  {
    wdPromptToSaveChanges = -2,
    wdSaveChanges = -1,
    wdDoNotSaveChanges = 0
  } // WdSaveOptions

  public enum WdOriginalFormat
  {
    wdWordDocument = 0,
    wdOriginalDocumentFormat = 1,
    wdPromptUser = 2
  } // WdOriginalFormat

  public enum WdFieldType
  {
    wdFieldEmpty = -1,
    wdFieldMergeField = 59
  } // WdFieldType

  public interface Font
  {
    String Name { get; set; }
  } // Font

  public interface Range
  {
    String Text { get; set; }
    Font Font { get; set; }
  } // Range

  public interface Selection
  {
    Font Font { get; set; }
    void TypeText(String Text);
  } // Selection

  public interface Field
  {
    WdFieldType Type { get; }
    Range Code { get; }
    Range Result { get; }
    void Select();
  } // Field

  /// <summary>
  /// Fields is only enumerable and counted here; the interop Fields also has Item, Add, Update and
  /// other members.
  /// </summary>
  public interface Fields : IEnumerable
  {
    int Count { get; }
  } // Fields

  public interface Document
  {
    Fields Fields { get; }
    void PrintOut(ref object Background, ref object Append, ref object Range, ref object OutputFileName, ref object From,
                  ref object To, ref object Item, ref object Copies, ref object Pages, ref object PageType, ref object PrintToFile,
                  ref object Collate, ref object ActivePrinterMacGX, ref object ManualDuplexPrint, ref object PrintZoomColumn,
                  ref object PrintZoomRow, ref object PrintZoomPaperWidth, ref object PrintZoomPaperHeight);
    void SaveAs(ref object FileName, ref object FileFormat, ref object LockComments, ref object Password, ref object AddToRecentFiles,
                ref object WritePassword, ref object ReadOnlyRecommended, ref object EmbedTrueTypeFonts, ref object SaveNativePictureFormat,
                ref object SaveFormsData, ref object SaveAsAOCELetter, ref object Encoding, ref object InsertLineBreaks,
                ref object AllowSubstitutions, ref object LineEnding, ref object AddBiDiMarks);
    void Close(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
  } // Document

  /// <summary>
  /// This Application has no Documents collection or ActiveDocument, so nothing here opens a
  /// Document; the interop Application offers both and many more members.
  /// </summary>
  public interface Application
  {
    Boolean Visible { get; set; }
    Selection Selection { get; }
    void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument);
  } // Application

  public class ApplicationClass : Application
  {
    public ApplicationClass()
    {
      throw NotInstalled.Error("Word.Application");
    } // ApplicationClass

    // Never reached: the constructor fails as without Word.
    public virtual Boolean Visible
    {
      get { throw NotInstalled.Error("Word.Application"); }
      set { throw NotInstalled.Error("Word.Application"); }
    }

    public virtual Selection Selection
    {
      get { throw NotInstalled.Error("Word.Application"); }
    }

    public virtual void Quit(ref object SaveChanges, ref object OriginalFormat, ref object RouteDocument)
    {
      throw NotInstalled.Error("Word.Application");
    } // Quit
  } // ApplicationClass
}
