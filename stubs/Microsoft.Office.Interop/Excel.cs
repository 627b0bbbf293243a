// Stand-in for Microsoft.Office.Interop.Excel: the members BlacklistExport and OfficeInfo name.
// Excel is not installed, so new ApplicationClass() throws the COMException of a missing class.
using System;

namespace Microsoft.Office.Interop.Excel
{
  public interface Application
  {
    Boolean DisplayAlerts { get; set; }
    Boolean Visible { get; set; }
    String Version { get; }
    void Quit();
  } // Application

  public interface Border
  {
    object Color { get; set; }
  } // Border

  public class ApplicationClass : Application
  {
    public ApplicationClass()
    {
      throw NotInstalled.Error("Excel.Application");
    } // ApplicationClass

    // Never reached: the constructor fails as without Excel.
    public virtual Boolean DisplayAlerts
    {
      get { throw NotInstalled.Error("Excel.Application"); }
      set { throw NotInstalled.Error("Excel.Application"); }
    }

    public virtual Boolean Visible
    {
      get { throw NotInstalled.Error("Excel.Application"); }
      set { throw NotInstalled.Error("Excel.Application"); }
    }

    public virtual String Version
    {
      get { throw NotInstalled.Error("Excel.Application"); }
    }

    public virtual void Quit()
    {
      throw NotInstalled.Error("Excel.Application");
    } // Quit
  } // ApplicationClass
}
