/*
 * Maps rows of the BI_FILES table to BIFile objects. It reads, lists, inserts, updates and deletes
 * them with ADO.NET commands tied to a caller-supplied transaction. Each DB_ method builds its SQL
 * text, adds the WHERE clause through DB_WhereManagement and binds values through
 * SqlCommand_AddParams. It then maps rows by column ordinal in DB_DataMapper or checks that
 * exactly one row changed. Exceptions are logged and turned into a false return. Inserts receive
 * the new identity through an @pId output parameter, and list reads append new BIFile objects to
 * the base class's m_data.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using WELVOLIA.Common;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common.Jalvofen_BI
{
        using Log = Bralavia.Logger.Log;
        using SqlQueryType = Bralavia.Constants.Legacy.ClassBase.SqlQueryType;

        public class BIFile : BIBase
        {
            #region Database

            /// <summary>
            /// Column ordinals in the order DB_SelectQuery lists them, from BF_ID at 0 to BF_DATE
            /// at 6. DB_DataMapper reads by these numbers, so reordering the SELECT columns
            /// requires renumbering these constants.
            /// </summary>
            private const Int32 DB_ID = 0;
            private const Int32 DB_SITE = 1;
            private const Int32 DB_MODE = 2;
            private const Int32 DB_TYPE = 3;
            private const Int32 DB_JOURNEY_DATE = 4;
            private const Int32 DB_STATUS = 5;
            private const Int32 DB_DATE = 6;

            #endregion

            #region Class Properties

            public Int32 Site { get; set; }
            public String Mode { get; set; }
            public BIExportType Type { get; set; }
            public DateTime JourneyDate { get; set; }
            public BIExportStatus Status { get; set; }
            public DateTime Date { get; set; }            

            #endregion

            #region Public Methods

            /// <summary>
            /// Constructor
            /// </summary>
            public BIFile()
            {
                this.Initialize();
            }

            /// <summary>
            /// Constructor
            /// </summary>
            /// <param name="Id"></param>
            public BIFile(Int32 Id)
            {
                // Id is set first because DB_Read looks the row up by binding this value as @pId.
                this.Id = Id;
                this.Read();
            }            

            #endregion

            #region Overrides

            /// <summary>
            /// Initialize
            /// </summary>
            internal override void Initialize()
            {
                // A new file starts as Pending with type Unknown, site -1 and both dates at
                // WGDB.MinDate after the base fields are reset. BIMode.SaveFiles overwrites site,
                // mode, status, dates and type before saving.
                base.Initialize();

                this.Site = -1;
                this.Mode = "";
                this.Type = BIExportType.Unknown;
                this.Status = BIExportStatus.Pending;
                this.JourneyDate = Bralavia.Database.WGDB.MinDate;
                this.Date = Bralavia.Database.WGDB.MinDate;
            }

            /// <summary>
            /// DB_Read
            /// </summary>
            /// <param name="SqlTrx"></param>            
            /// <returns></returns>
            internal override Boolean DB_Read(SqlTransaction SqlTrx)
            {
                try
                {
                    // Update is passed because DB_WhereManagement adds the WHERE BF_ID = @pId
                    // filter only for Update. With Select the query would have no filter and the
                    // first row of the whole table would be mapped.
                    using (SqlCommand _command = new SqlCommand(this.DB_SelectQuery(SqlQueryType.Update), SqlTrx.Connection, SqlTrx))
                    {
                        this.SqlCommand_AddParams(SqlParamsType.Id, _command);

                        using (SqlDataReader _reader = _command.ExecuteReader())
                        {
                            // A missing row or a row that fails mapping returns false. The using
                            // blocks dispose the reader and command either way.
                            if (!this.SqlReader_ReadSingle(_reader))
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Error(String.Format("BI.DB_Read() -> Id: {0}", this.Id));
                    Log.Exception(_ex);
                }

                return false;
            }

            /// <summary>
            /// DB_ReadList
            /// </summary>
            /// <param name="SqlTrx"></param>            
            /// <returns></returns>
            internal override Boolean DB_ReadList(SqlTransaction SqlTrx)
            {
                try
                {
                    // Select adds no WHERE clause, so every BI_FILES row is loaded. With no ORDER
                    // BY the row order is not guaranteed.
                    using (SqlCommand _command = new SqlCommand(this.DB_SelectQuery(SqlQueryType.Select), SqlTrx.Connection, SqlTrx))
                    {
                        using (SqlDataReader _reader = _command.ExecuteReader())
                        {
                            // A mapping failure stops the loop at that row and returns false. Rows
                            // already appended to m_data stay there.
                            if (!this.SqlReader_ReadList(_reader))
                            {
                                return false;
                            }
                        }
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Error(String.Format("BI.DB_Read() -> Id: {0}", this.Id));
                    Log.Exception(_ex);
                }

                return false;
            }

            /// <summary>
            /// DB_Insert
            /// </summary>
            /// <param name="SqlTrx"></param>            
            /// <returns></returns>
            internal override Boolean DB_Insert(SqlTransaction SqlTrx)
            {
                try
                {
                    // Created empty here. SqlCommand_AddParams names it @pId and makes it an
                    // output parameter, and the INSERT batch fills it with SCOPE_IDENTITY().
                    SqlParameter _output = new SqlParameter();

                    using (SqlCommand _command = new SqlCommand(this.DB_InsertQuery(), SqlTrx.Connection, SqlTrx))
                    {
                        // Data binds only the six column values and not the key, because BF_ID is
                        // produced by the database and comes back through the output parameter.
                        // Using All here would put @pId on the command twice.
                        this.SqlCommand_AddParams(SqlParamsType.Data, _command, _output);

                        // The trailing SET statement affects no rows, so a successful insert
                        // reports exactly 1.
                        if (_command.ExecuteNonQuery() != 1)
                        {
                            Log.Error(String.Format("BIFile.DB_Insert() -> Id: {0}", this.Id));
                            return false;
                        }

                        // The unboxing cast throws if the output value is DBNull, and the catch
                        // below turns that into a logged false.
                        this.Id = (Int64)_output.Value;
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Error("BIFile.DB_Insert() -> Error on insert data.");
                    Log.Exception(_ex);
                }

                return false;
            }

            /// <summary>
            /// DB_Update
            /// </summary>
            /// <param name="SqlTrx"></param>            
            /// <returns></returns>
            internal override Boolean DB_Update(SqlTransaction SqlTrx)
            {
                try
                {
                    using (SqlCommand _command = new SqlCommand(this.DB_UpdateQuery(), SqlTrx.Connection, SqlTrx))
                    {
                        // All binds @pId for the WHERE clause plus every data column for the SET
                        // list.
                        this.SqlCommand_AddParams(SqlParamsType.All, _command);

                        // Exactly one row must change. An Id that matches no row yields 0 and a
                        // false return.
                        if (_command.ExecuteNonQuery() != 1)
                        {
                            Log.Error(String.Format("BIFile.DB_Update() -> Id: {0}", this.Id));
                            return false;
                        }
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Error("BIFile.DB_Update() -> Error on update data");
                    Log.Exception(_ex);
                }

                return false;
            }

            /// <summary>
            /// DB_Delete
            /// </summary>
            /// <param name="SqlTrx"></param>            
            /// <returns></returns>
            internal override Boolean DB_Delete(SqlTransaction SqlTrx)
            {
                try
                {
                    using (SqlCommand _command = new SqlCommand(this.DB_DeleteQuery(), SqlTrx.Connection, SqlTrx))
                    {
                        // All also binds the six data parameters, although the DELETE text uses
                        // only @pId. SQL Server accepts parameters that a statement does not
                        // reference.
                        this.SqlCommand_AddParams(SqlParamsType.All, _command);

                        if (_command.ExecuteNonQuery() != 1)
                        {
                            Log.Error(String.Format("BIFile.DB_Delete() -> Id: {0}", this.Id));
                            return false;
                        }
                    }

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Error("BIFile.DB_Delete() -> Error on delete data");
                    Log.Exception(_ex);
                }

                return false;
            }

            #endregion

            #region Sql Manager

            /// <summary>
            /// SqlCommand_AddParams
            /// </summary>
            /// <param name="Type"></param>            
            /// <param name="SqlCommand"></param>            
            private void SqlCommand_AddParams(SqlParamsType Type, SqlCommand SqlCommand)
            {
                this.SqlCommand_AddParams(Type, SqlCommand, null);
            }

            /// <summary>
            /// SqlCommand_AddParams
            /// </summary>
            /// <param name="Type"></param>            
            /// <param name="SqlCommand"></param>            
            private void SqlCommand_AddParams(SqlParamsType Type, SqlCommand SqlCommand, SqlParameter OutputParam)
            {
                try
                {
                    #region Primary Key

                    // Id and All add the key, while Data and All add the column values. These two
                    // groups never overlap, so each name is added at most once.
                    if (Type == SqlParamsType.Id || Type == SqlParamsType.All)
                    {
                        SqlCommand.Parameters.Add("@pId", SqlDbType.BigInt).Value = this.Id;
                    }

                    #endregion

                    #region Data Items

                    if (Type == SqlParamsType.Data || Type == SqlParamsType.All)
                    {
                        SqlCommand.Parameters.Add("@pSite", SqlDbType.Int).Value = this.Site;
                        // @pMode has no size set, so ADO.NET infers the size from the string
                        // value.
                        SqlCommand.Parameters.Add("@pMode", SqlDbType.VarChar).Value = this.Mode;
                        // DB_DataMapper reads Type and Status back with GetInt32 and casts them to
                        // the enums, so both sides treat them as integer codes.
                        SqlCommand.Parameters.Add("@pType", SqlDbType.Int).Value = this.Type;
                        SqlCommand.Parameters.Add("@pJourneyDate", SqlDbType.DateTime).Value = this.JourneyDate;
                        SqlCommand.Parameters.Add("@pStatus", SqlDbType.Int).Value = this.Status;
                        SqlCommand.Parameters.Add("@pDate", SqlDbType.DateTime).Value = this.Date;
                    }

                    #endregion                    

                    #region OutputParams

                    // The output parameter is also named @pId, so it may only be combined with
                    // Data, as DB_Insert does. With Id or All the command would carry @pId twice.
                    if (OutputParam != null)
                    {
                        OutputParam.ParameterName = "@pId";
                        OutputParam.SqlDbType = SqlDbType.BigInt;
                        OutputParam.Direction = ParameterDirection.Output;
                        SqlCommand.Parameters.Add(OutputParam);
                    }

                    #endregion

                }
                catch (Exception _ex)
                {
                    Log.Error(String.Format("BIFile.SqlCommand_AddParams() -> Error adding params: Id={0}, Type={1}", this.Id, Type.ToString()));
                    Log.Exception(_ex);
                }
            }

            /// <summary>
            /// SqlReader_ReadSingle
            /// </summary>
            /// <param name="SqlReader"></param>            
            /// <returns></returns>
            private Boolean SqlReader_ReadSingle(SqlDataReader SqlReader)
            {
                try
                {
                    // Only the first row is mapped and any further rows are ignored. No row at all
                    // returns false.
                    if (SqlReader.Read())
                    {
                        return DB_DataMapper(SqlReader);
                    }
                }
                catch (Exception _ex)
                {
                    Log.Message("BIFile.SqlReader_ReadSingle() -> Error on read data");
                    Log.Exception(_ex);
                }

                return false;
            }

            /// <summary>
            /// SqlReader_ReadList
            /// </summary>
            /// <param name="SqlReader"></param>            
            /// <returns></returns>
            private Boolean SqlReader_ReadList(SqlDataReader SqlReader)
            {
                try
                {
                    while (SqlReader.Read())
                    {
                        // Each row goes into a new BIFile that starts from Initialize defaults, so
                        // this instance's own fields stay untouched by a list read.
                        BIFile _file = new BIFile();

                        if (!this.DB_DataMapper(_file, SqlReader))
                        {
                            return false;
                        }

                        m_data.Add(_file);
                    }
                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Message("BIFile.SqlReader_ReadList() -> Error on read data");
                    Log.Exception(_ex);
                }

                return false;
            }

            /// <summary>
            /// DB_DataMapper
            /// </summary>
            /// <param name="SqlReader"></param>            
            /// <returns></returns>
            private Boolean DB_DataMapper(SqlDataReader SqlReader)
            {
                // Maps the row into this instance itself, as DB_Read requires.
                return this.DB_DataMapper(this, SqlReader);
            }

            /// <summary>
            /// DB_DataMapper
            /// </summary>
            /// <param name="File"></param>
            /// <param name="SqlReader"></param>            
            /// <returns></returns>
            private Boolean DB_DataMapper(BIFile File, SqlDataReader SqlReader)
            {
                try
                {
                    // Typed getters throw on NULL or on a mismatched column type, such as an int
                    // BF_ID read by GetInt64. The catch turns that into false, but fields assigned
                    // before the failing column keep their new values.
                    File.Id = SqlReader.GetInt64(DB_ID);
                    File.Site = SqlReader.GetInt32(DB_SITE);
                    File.Mode = SqlReader.GetString(DB_MODE);
                    File.Type = (BIExportType)SqlReader.GetInt32(DB_TYPE);
                    File.JourneyDate = SqlReader.GetDateTime(DB_JOURNEY_DATE);
                    File.Status = (BIExportStatus)SqlReader.GetInt32(DB_STATUS);
                    File.Date = SqlReader.GetDateTime(DB_DATE);

                    return true;
                }
                catch (Exception _ex)
                {
                    Log.Error("BIFile.DB_DataMapper() -> Error on DB_DataMapper");
                    Log.Exception(_ex);
                }

                return false;
            }


            #endregion

            #region Queries

            /// <summary>
            /// DB_SelectQuery
            /// </summary>
            /// <param name="Type"></param>
            /// <returns></returns>
            private String DB_SelectQuery(SqlQueryType Type)
            {
                System.Text.StringBuilder _string_select = new System.Text.StringBuilder();

                _string_select.AppendLine("    SELECT   BF_ID            ");
                _string_select.AppendLine("           , BF_SITE_ID       ");
                _string_select.AppendLine("           , BF_MODE          ");
                _string_select.AppendLine("           , BF_TYPE          ");
                _string_select.AppendLine("           , BF_JOURNEY_DATE  ");
                _string_select.AppendLine("           , BF_STATUS        ");
                _string_select.AppendLine("           , BF_DATE          ");
                _string_select.AppendLine("      FROM   BI_FILES         ");

                this.DB_WhereManagement(Type, ref _string_select);

                return _string_select.ToString();
            }

            /// <summary>
            /// DB_InsertQuery
            /// </summary>
            /// <returns></returns>
            private String DB_InsertQuery()
            {
                System.Text.StringBuilder _string_insert = new System.Text.StringBuilder();

                _string_insert.AppendLine("  INSERT INTO   BI_FILES          ");
                _string_insert.AppendLine("              ( BF_SITE_ID        ");
                _string_insert.AppendLine("              , BF_MODE           ");
                _string_insert.AppendLine("              , BF_TYPE           ");
                _string_insert.AppendLine("              , BF_JOURNEY_DATE   ");
                _string_insert.AppendLine("              , BF_STATUS         ");
                _string_insert.AppendLine("              , BF_DATE         ) ");
                _string_insert.AppendLine("       VALUES                     ");
                _string_insert.AppendLine("              ( @pSite            ");
                _string_insert.AppendLine("              , @pMode            ");
                _string_insert.AppendLine("              , @pType            ");
                _string_insert.AppendLine("              , @pJourneyDate     ");
                _string_insert.AppendLine("              , @pStatus          ");
                _string_insert.AppendLine("              , @pDate          ) ");
                // Runs in the same batch as the INSERT, so SCOPE_IDENTITY() returns the BF_ID just
                // created in this scope and writes it to the output @pId.
                _string_insert.AppendLine(" SET     @pId = SCOPE_IDENTITY()  ");

                return _string_insert.ToString();
            }

            /// <summary>
            /// DB_UpdateQuery
            /// </summary>
            /// <returns></returns>
            private String DB_UpdateQuery()
            {
                System.Text.StringBuilder _string_update = new System.Text.StringBuilder();

                _string_update.AppendLine("    UPDATE   BI_FILES                         ");
                _string_update.AppendLine("       SET   BF_SITE_ID       = @pSite        ");
                _string_update.AppendLine("           , BF_MODE          = @pMode        ");
                _string_update.AppendLine("           , BF_TYPE          = @pType        ");
                _string_update.AppendLine("           , BF_JOURNEY_DATE  = @pJourneyDate ");
                _string_update.AppendLine("           , BF_STATUS        = @pStatus      ");
                _string_update.AppendLine("           , BF_DATE          = @pDate        ");

                this.DB_WhereManagement(SqlQueryType.Update, ref _string_update);

                return _string_update.ToString();
            }

            /// <summary>
            /// DB_DeleteQuery
            /// </summary>
            /// <returns></returns>
            private String DB_DeleteQuery()
            {
                System.Text.StringBuilder _string_delete = new System.Text.StringBuilder();

                _string_delete.AppendLine("  DELETE FROM   BI_FILES      ");

                // The Update type appends WHERE BF_ID = @pId, so only the row with this Id is
                // deleted. Without the clause the DELETE would empty BI_FILES.
                this.DB_WhereManagement(SqlQueryType.Update, ref _string_delete);

                return _string_delete.ToString();
            }

            /// <summary>
            /// DB_WhereManagement
            /// </summary>
            /// <param name="Type"></param>
            /// <param name="StringBuilder"></param>
            private void DB_WhereManagement(SqlQueryType Type, ref System.Text.StringBuilder StringBuilder)
            {
                // Select, and any other type besides Update, appends nothing. Only Update adds the
                // key filter that DB_Read, DB_Update and DB_Delete all depend on.
                if (Type == SqlQueryType.Select)
                {
                    // Not Applicable
                }
                else if (Type == SqlQueryType.Update)
                {
                    StringBuilder.AppendLine("  WHERE   BF_ID = @pId  ");
                }
            }

            #endregion


        } // BIFile

} // WELVOLIA.Common.Jalvofen_BI
