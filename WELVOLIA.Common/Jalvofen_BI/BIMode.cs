/*
 * Represents one BI export mode whose settings are stored as general parameters in the LorraNex
 * group rather than in a table. The static properties read the comma-separated mode list and the
 * key prefix. DB_Read loads Enabled and OutputFolder from keys made by MakeSubKey, and DB_Update
 * writes both back through GeneralParamService inside the given transaction. SaveFiles queues one
 * pending BIFile per export type for a site and working day.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.CommonExtended;

namespace WELVOLIA.Common.Jalvofen_BI
{
    using Log = Bralavia.Logger.Log;

    public class BIMode : BIBase
    {
        #region Class Attributes

        public static String Modes
        {
            get
            {
                return GeneralParam.GetString("LorraNex", "External_BI.Mode");
            }
        }
        public static String BaseName
        {
            get
            {
                return GeneralParam.GetString("LorraNex", "External_BI.BaseName");
                
            }
        }
        public static String[] GetAvailableModes
        {
            get
            {
                // An empty setting yields no modes, instead of the single empty mode that Split
                // would return.
                if (Modes == String.Empty)
                {
                    return new String[] { };
                }
                // Entries are not trimmed, so "A, B" yields "A" and " B", and that leading space
                // becomes part of the second mode's parameter keys.
                return Modes.Split(',');
            }
        }
        public String Mode { get; set; }
        public Boolean Enabled { get; set; } // GP Enabled
        public String OutputFolder { get; set; } // GP Output folder
        public List<BIFile> Files { get; set; }

        #endregion

        #region Class Constructor

        /// <summary>
        /// Constructor
        /// </summary>
        public BIMode() { }

        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="Mode"></param>
        public BIMode(String Mode)
        {
            // Mode is set before Read because DB_Read builds every parameter key from it through
            // MakeSubKey.
            this.Mode = Mode;
            this.Read();
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Saves one pending file to export for each export type
        /// </summary>
        /// <param name="WorkingDay"></param>
        /// <param name="SiteId"></param>
        /// <returns></returns>
        public Boolean SaveFiles(DateTime WorkingDay, Int32 SiteId)
        {
            try
            {
                // One object is reused for every type; only Type changes between the Save calls
                // below.
                BIFile _file = new BIFile();
                // The mode stored on the files is always "JALVOFEN", whatever this instance's Mode
                // is.
                _file.Mode = "JALVOFEN";
                _file.Status = BIExportStatus.Pending;
                _file.Site = SiteId;
                _file.JourneyDate = WorkingDay;
                _file.Date = Bralavia.Database.WGDB.Now;

                foreach (BIExportType _type in Enum.GetValues(typeof(BIExportType)))
                {
                    // Unknown is skipped, so the loop saves one file for each other enum value. It
                    // stops at the first failing Save without trying the remaining types.
                    if (_type == BIExportType.Unknown)
                    {
                        continue;
                    }

                    _file.Type = _type;

                    if (!_file.Save())
                    {
                        return false;
                    }
                }

                return true;
            }
            catch (Exception _ex)
            {
                Log.Error(String.Format("BI.SaveFiles() -> Error on saving pending files to export", this.Id));
                Log.Exception(_ex);
            }

            return false;
        }

        #endregion

        #region Database Methods

        /// <summary>
        /// BIMode Database Layer: DB_Read
        /// </summary>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        internal override Boolean DB_Read(SqlTransaction SqlTrx)
        {
            try
            {
                // Missing keys fall back to Enabled = false and an empty output folder.
                this.Enabled = GeneralParam.GetBoolean("LorraNex",this.MakeSubKey("Enabled"), false);
                this.OutputFolder = GeneralParam.GetString("LorraNex", this.MakeSubKey("OutputFolder"), String.Empty);

                return true;
            }
            catch (Exception _ex)
            {
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// BIMode Database Layer: DB_Save
        /// </summary>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        internal override Boolean DB_Save(SqlTransaction SqlTrx)
        {
            return this.DB_Update(SqlTrx);
        }

        /// <summary>
        /// BIMode Database Layer: DB_Update
        /// </summary>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        internal override Boolean DB_Update(SqlTransaction SqlTrx)
        {
            // Enabled is written as "1" or "0" with ParametersTypeForSite.Both. The folder is
            // written only if this first write succeeds, both within the caller's transaction.
            if (!Bralavia.CommonExtended.GeneralParamService.GenerateGeneralParam("LorraNex", this.MakeSubKey("Enabled"), this.Enabled ? "1" : "0" , SqlTrx, ParametersTypeForSite.Both))
            {
                return false;
            }

            if (!Bralavia.CommonExtended.GeneralParamService.GenerateGeneralParam("LorraNex", this.MakeSubKey("OutputFolder"), this.OutputFolder, SqlTrx, ParametersTypeForSite.Both))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Clone an object instance
        /// </summary>
        /// <returns></returns>
        internal BIMode Clone()
        {
            // Copies only Mode, Enabled and OutputFolder. Files is not copied, so the clone's
            // Files is null.
            return new BIMode
            {
                Mode = Mode,
                Enabled = Enabled,
                OutputFolder = OutputFolder
               
            };
        }

        /// <summary>
        /// Make Subkey for updating parameter with the value of the mode
        /// </summary>
        private String MakeSubKey(String Parameter)
        {
            // For example, BaseName "BI." with Mode "X" and Parameter "Enabled" gives the key
            // "BI.X.Enabled".
            return BaseName + Mode + "." + Parameter;
        }

        #endregion

    } // BIMode
} // WELVOLIA.Common
