/*
 * Writes rows of the blacklist_file_imported table inside a transaction the caller owns. Insert
 * and Update turn a BarredList's field list into a parameterized statement through private
 * builders, and Delete builds a statement keyed by blkf_id. Each public method runs its command,
 * disposes it and reports success as a bool instead of throwing. No state is kept between calls:
 * the transaction passed in supplies the connection, and committing or rolling back stays with the
 * caller.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text;
using WELVOLIA.Common.Utilities;
using Bralavia.Logger;
using System.Data.SqlClient;

namespace WELVOLIA.Common.Entrances.BarredListExtended
{
    public class BarredListRepository: IBarredListRepository
    {
        /// <summary>
        /// Using transaction creates SQL Insert command into BLACKLIST_FILE_IMPORTED for the givem List.
        /// </summary>
        /// <param name="barredType">Barred List Type</param>
        /// <param name="barredList">List for insert into table BLACKLIST_FILE_IMPORTED </param>
        /// <param name="trx">Uding Transaction</param>
        /// <returns>True,False</returns>
        public bool Insert(Int32 barredType, BarredList barredList, IDbTransaction trx)
        {
            Boolean _insert = false;

            // Any exception, whether from building or from executing the command, is logged and
            // becomes false. The transaction is left untouched, so the caller must check the
            // result before committing.
            try
            {
                using (IDbCommand _cmd = CreateInsertCommand(barredType, barredList, trx))
                {
                    // The affected-row count is ignored, so true means only that no exception was
                    // raised.
                    _cmd.ExecuteNonQuery();
                    _insert = true;
                }
            }
            catch (Exception ex)
            {
                _insert = false;
                Log.Exception(ex);
            }

            return _insert;
        }

        /// <summary>
        /// Using transaction creates SQL Update command into BLACKLIST_FILE_IMPORTED for the givem List.
        /// </summary>
        /// <param name="id">Id, Primary Key</param>
        /// <param name="barredType">Barred List Type</param>        
        /// <param name="barredList">List for update of table BLACKLIST_FILE_IMPORTED </param>
        /// <param name="trx">Uding Transaction</param>
        /// <returns>True,False</returns>
        public bool Update(Int32 id, Int32 barredType, BarredList barredList, IDbTransaction trx)
        {
            Boolean _update = false;

            try
            {
                using (IDbCommand _cmd = CreateUpdateCommand(id, barredType, barredList, trx))
                {
                    // An id with no matching row updates zero rows without an error, so Update
                    // still returns true in that case.
                    _cmd.ExecuteNonQuery();
                    _update = true;
                }
            }
            catch (Exception ex)
            {
                _update = false;
                Log.Exception(ex);
            }

            return _update;
        }

        /// <summary>
        /// Using transaction creates SQL delete command into BLACKLIST_FILE_IMPORTED, For the given id.
        /// </summary>
        /// <param name="id">Id, Primary Key</param>        
        /// <param name="trx">Uding Transaction</param>
        /// <returns>True,False</returns>
        public bool Delete(Int32 id, IDbTransaction trx)
        {
            Boolean _deleted_ok = false;

            try
            {
                using (IDbCommand _cmd = CreateDeleteCommand(id, trx))
                {
                    // As with Update, deleting an id that has no row raises no error and returns
                    // true.
                    _cmd.ExecuteNonQuery();
                    _deleted_ok = true;
                }
            }
            catch (Exception _ex)
            {
                _deleted_ok = false;
                Log.Exception(_ex);
            }

            return _deleted_ok;
        }

        /// <summary>
        /// Wraps the row in a BarredListBlock and returns whatever its Process call reports for the
        /// requested state and this transaction.
        /// </summary>
        public bool BlockUnlockAccount(BarredList barred, bool isBlocked, IDbTransaction trx)
        {
            BarredListBlock _block_list = new BarredListBlock(barred);
            return _block_list.Process(isBlocked, trx); 
        }
        
        #region "Commands"

        /// <summary>
        /// Create SQLCommand for the insert of the fields provider by the BarredList.
        /// </summary>
        /// <param name="barredType">Barred List Type</param>
        /// <param name="barredList"></param>
        /// <param name="trx"></param>
        private IDbCommand CreateInsertCommand(Int32 barredType, BarredList barredList, IDbTransaction trx)
        {
            StringBuilder _sb_insert_fields;
            StringBuilder _sb_insert_values;
            String _sql_insert_txt = null;


            _sb_insert_fields = new StringBuilder();
            _sb_insert_values = new StringBuilder();

            IList<DataBaseFieldResource> _fields_list = barredList.GetFields();
            IDbCommand txn_command = new SqlCommand();

            foreach (DataBaseFieldResource _field in _fields_list)
            {
                // Only fields with a column name and a non-null value are included. A null
                // property therefore leaves its column out of the INSERT, so the table's default
                // applies rather than an explicit write.
                if (!String.IsNullOrEmpty(_field.ColumnName) && _field.ObjectValue != null)
                {
                    IDbDataParameter _sql_param = txn_command.CreateParameter();

                    // The parameter name comes from the property name, not the column name. For
                    // example, PropertyName "P1" gives "@pP1", so included fields need distinct
                    // property names.
                    _sql_param.ParameterName = String.Format("@p{0}", _field.PropertyName);
                    _sql_param.Value = _field.ObjectValue == null ? DBNull.Value : _field.ObjectValue;
                    txn_command.Parameters.Add(_sql_param);


                    // An empty builder marks the first included field, which is written without a
                    // leading comma. Each later field gets a comma prefix, one entry per line.
                    if (String.IsNullOrEmpty(_sb_insert_fields.ToString()))
                    {
                        _sb_insert_fields.AppendLine(_field.ColumnName);
                        _sb_insert_values.AppendLine(String.Format("@p{0}", _field.PropertyName));
                    }
                    else
                    {
                        _sb_insert_fields.AppendLine(String.Format(",{0}", _field.ColumnName));
                        _sb_insert_values.AppendLine(String.Format(",@p{0}", _field.PropertyName));
                    }
                }
            }

            // Origin and type are appended after the loop with leading commas. This requires at
            // least one included field before them to form a valid column list.
            _sb_insert_fields.AppendLine(",bklf_origin");
            _sb_insert_values.AppendLine(",@pOrigin");

            IDbDataParameter _sql_param_origin = txn_command.CreateParameter();
            _sql_param_origin.ParameterName = "@pOrigin";
            // Every row inserted here gets origin 1, whatever the BarredList holds.
            _sql_param_origin.Value = 1;
            txn_command.Parameters.Add(_sql_param_origin);

            _sb_insert_fields.AppendLine(",blkf_id_type ");
            _sb_insert_values.AppendLine(",@pBarredType ");

            IDbDataParameter _sql_param_barred_type = txn_command.CreateParameter();
            _sql_param_barred_type.ParameterName = "@pBarredType";
            _sql_param_barred_type.Value = barredType;
            txn_command.Parameters.Add(_sql_param_barred_type);

            _sql_insert_txt = "INSERT INTO blacklist_file_imported({0}) VALUES({1})";
            // For example, one included field with column c1 and property P1 yields INSERT INTO
            // blacklist_file_imported(c1, bklf_origin, blkf_id_type) VALUES(@pP1, @pOrigin,
            // @pBarredType), split across lines.
            _sql_insert_txt = String.Format(_sql_insert_txt, _sb_insert_fields.ToString(), _sb_insert_values.ToString());

            txn_command.CommandText = _sql_insert_txt;
            txn_command.CommandType = CommandType.Text;
            // The command is a SqlCommand, so the transaction's connection must be a
            // SqlConnection. Binding it to trx enlists the statement in the caller's unit of work.
            txn_command.Connection = trx.Connection;
            txn_command.Transaction = trx;

            return txn_command;
        }


        /// <summary>
        /// Create SQLCommand for the update of the fields provider by the BarredList.
        /// </summary> 
        /// <param name="id">Id, Primary Key</param>
        /// <param name="barredType">Barred List Type</param>
        /// <param name="barredList"></param>
        /// <param name="trx"></param>
        private IDbCommand CreateUpdateCommand(Int32 id, Int32 barredType, BarredList barredList, IDbTransaction trx)
        {
            string _sql_update_txt = null;
            StringBuilder _sb_update_fields = new StringBuilder();
            IList<DataBaseFieldResource> _fields_list = barredList.GetFields();

            IDbCommand txn_command = new SqlCommand();

            foreach (DataBaseFieldResource _field in _fields_list)
            {
                // The same filter as the insert applies here. A null property leaves that column's
                // stored value unchanged rather than setting it to NULL.
                if (!string.IsNullOrEmpty(_field.ColumnName) && _field.ObjectValue != null)
                {
                    IDbDataParameter _sqlParam = txn_command.CreateParameter();

                    _sqlParam.ParameterName = String.Format("@p{0}", _field.PropertyName);
                    _sqlParam.Value = _field.ObjectValue;
                    txn_command.Parameters.Add(_sqlParam);

                    // As in the insert builder, only the first assignment lacks a comma. For
                    // example, with P1 on c1 the SET list reads c1 = @pP1, bklf_origin = @pOrigin,
                    // blkf_id_type = @pBarredType.
                    if (string.IsNullOrEmpty(_sb_update_fields.ToString()))
                    {
                        _sb_update_fields.AppendLine(String.Format("{0} = @p{1}", _field.ColumnName, _field.PropertyName));
                    }
                    else
                    {
                        _sb_update_fields.AppendLine(String.Format("," + "{0} = @p{1}", _field.ColumnName, _field.PropertyName));
                    }
                }
            }

            // Every update rewrites origin to 1 and the type to barredType. These trailing
            // assignments also need at least one included field before them.
            _sb_update_fields.AppendLine(",bklf_origin = @pOrigin");

            IDbDataParameter _sql_param_origin = txn_command.CreateParameter();
            _sql_param_origin.ParameterName = "@pOrigin";
            _sql_param_origin.Value = 1;
            txn_command.Parameters.Add(_sql_param_origin);

            _sb_update_fields.AppendLine(",blkf_id_type = @pBarredType");

            IDbDataParameter _sql_param_barred_type = txn_command.CreateParameter();
            _sql_param_barred_type.ParameterName = "@pBarredType";
            _sql_param_barred_type.Value = barredType;
            txn_command.Parameters.Add(_sql_param_barred_type);


            _sql_update_txt = "UPDATE blacklist_file_imported SET {0} WHERE blkf_id = @pBarredListID ";
            _sql_update_txt = String.Format(_sql_update_txt, _sb_update_fields.ToString());

            txn_command.CommandText = _sql_update_txt;
            txn_command.CommandType = CommandType.Text;
            txn_command.Connection = trx.Connection;
            txn_command.Transaction = trx;

            // The WHERE parameter is added after CommandText is set. SqlClient binds parameters by
            // name, so the order in which they are added does not matter.
            IDbDataParameter _sql_param_barred_id = txn_command.CreateParameter();
            _sql_param_barred_id.ParameterName = "@pBarredListID";
            _sql_param_barred_id.Value = id;
            txn_command.Parameters.Add(_sql_param_barred_id);

            return txn_command;
        }

        /// <summary>
        /// Create SQLCommand for the delete of the identified Barred, BLACKLIST and PASSBACK.
        /// </summary> 
        /// <param name="id">Id, Primary Key</param>
        /// <param name="trx"></param>
        private IDbCommand CreateDeleteCommand(Int32 id, IDbTransaction trx)
        {
            // Removes only the row whose blkf_id equals the given id. Nothing else is touched.
            string _sql_delete_txt = "DELETE FROM blacklist_file_imported WHERE blkf_id = @pBarredListID ";

            IDbCommand txn_command = new SqlCommand();
            txn_command.CommandText = _sql_delete_txt;
            txn_command.CommandType = CommandType.Text;
            txn_command.Connection = trx.Connection;
            txn_command.Transaction = trx;

            IDbDataParameter _sql_param_barred_id = txn_command.CreateParameter();
            _sql_param_barred_id.ParameterName = "@pBarredListID";
            _sql_param_barred_id.Value = id;
            txn_command.Parameters.Add(_sql_param_barred_id);

            return txn_command;
        }
        #endregion
    }
}
