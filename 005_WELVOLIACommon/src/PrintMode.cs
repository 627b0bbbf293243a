using System.Management;

namespace WELVOLIA.Common
{
  // Common file for printer defines
  public enum PrintMode
  {
    Preview = 0,
    Print = 1
  }
}
