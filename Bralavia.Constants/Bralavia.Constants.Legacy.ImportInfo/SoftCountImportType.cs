// Machine type of a soft count file ("SoftCount"/"FormatNNN.Type"); its name is also the name of
// the class that reads it (ImportManager). Numbers of 005 SoftCountEnums.cs.
namespace Bralavia.Constants.Legacy.ImportInfo
{
  public enum SoftCountImportType
  {
    Cummins = 1
  } // SoftCountImportType
}
