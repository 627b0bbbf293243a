/*
 * Holds the setting key names, mode names and enumerations used for BI exports, on a class derived
 * from ClassBase. Each of the six DB_ overrides only passes the caller's transaction to the
 * ClassBase implementation and returns its result, so reading, listing, saving, inserting,
 * updating and deleting behave exactly as in the base class.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class BIBase : ClassBase
  {
    public struct BIConstants
    {
      public struct BIGeneralParams
      {
        internal const string IPLyC = "IPLyC";
        internal const string ExternalBIMode = "External_BI.Mode";
        internal const string ExternalBIBaseName = "External_BI.BaseName";
        internal const string Enabled = "Enabled";
        internal const string OutputFolder = "OutputFolder";
      }

      public struct BIModes
      {
        public const String JALVOFEN = "JALVOFEN";
      }
    }

    /// <summary>
    /// Every value is fixed explicitly, and Unknown sits apart at 99, so new export types can take
    /// 4 upward without moving any existing number.
    /// </summary>
    public enum BIExportType
    {
      Handpays = 0,
      DailyCounters = 1,
      DailyCountersByHour = 2,
      DailyNetwin = 3,
      Unknown = 99
    }

    public enum BIExportStatus
    {
      Pending = 0,
      InProgress = 1,
      Finished = 2
    }

    public enum SqlParamsType
    {
      All = 0,
      Id = 1,
      Data = 2
    }

    internal override Boolean DB_Read(SqlTransaction SqlTrx)
    {
      return base.DB_Read(SqlTrx);

    } // DB_Read

    internal override Boolean DB_ReadList(SqlTransaction SqlTrx)
    {
      return base.DB_ReadList(SqlTrx);
    } // DB_ReadList

    internal override Boolean DB_Save(SqlTransaction SqlTrx)
    {
      return base.DB_Save(SqlTrx);
    } // DB_Save

    internal override Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      return base.DB_Insert(SqlTrx);

    } // DB_Insert

    internal override Boolean DB_Update(SqlTransaction SqlTrx)
    {
      return base.DB_Update(SqlTrx);

    } // DB_Update

    internal override Boolean DB_Delete(SqlTransaction SqlTrx)
    {
      return base.DB_Delete(SqlTrx);
    } // DB_Delete

  }
}
