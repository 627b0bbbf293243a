/*
 * Import key choices numbered 0 to 2, StackerId being the default.
 */
using System.Data.SqlClient;
using WELVOLIA.Common;

namespace WELVOLIA.Common.CollectionImport
{
  public enum ImportId
  {
    StackerId = 0,
    EGMBaseName = 1,
    EGMFloorId = 2
  }

}
