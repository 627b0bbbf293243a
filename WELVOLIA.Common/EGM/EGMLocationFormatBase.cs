/*
 * Base for the EGM location format configuration: it holds the row Id and LastUpdate and declares
 * DB_Insert and DB_Update as virtual methods that return false unless a subclass overrides them.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common.EGM
{
  public class EGMLocationFormatBase
  {
    public const Int32 DEFAULT_ID_VALUE = -1;


    #region "Properties"
    /// <summary>
    /// EGMLocationFormat Id
    /// </summary>
    public Int32 Id { get; set; }

    public DateTime LastUpdate { get; set; }
    #endregion

    #region "Constructor"

    public EGMLocationFormatBase()
    {
    }

    #endregion

    internal virtual Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      return false;
    }

    internal virtual Boolean DB_Update(SqlTransaction SqlTrx)
    {
      return false;
    }
  }
}
