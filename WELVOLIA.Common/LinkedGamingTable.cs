/*
 * Plain holder that links a gaming table and its type to cashier and gaming table session ids,
 * with a factory for an unknown placeholder.
 */
using System;
using System.Data.SqlClient;
using WELVOLIA.CommonA;

namespace WELVOLIA.Common
{
  public class LinkedGamingTable
  {
    public Int32 TypeId;
    public String TypeName;
    public Int32 TableId;
    public String TableName;
    public Int64 CashierSession;
    public Int64 GamingTableSession;


    #region STATIC METHODS
    /// <summary>
    /// Get an LinkedGamingTable with default values
    /// </summary>
    /// <returns></returns>
    public static LinkedGamingTable UnknownSession()
    {
      // Sets all four ids to -1 to mark an unknown session, while TypeName and TableName stay
      // null.
      return new LinkedGamingTable()
      {
        TableId = -1,
        TypeId = -1,
        GamingTableSession = -1,
        CashierSession = -1
      };
    }
    #endregion STATIC METHODS
  } // LinkedGamingTable
}
