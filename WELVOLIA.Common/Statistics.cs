/*
 * Collects per-name timing samples in memory and periodically writes them as rows to the STATS
 * table. AddSample finds or creates a StatisticsItem for the given name under m_lock_root and adds
 * the sample to its running sums, sums of squares, minimums and maximums. Save swaps out the whole
 * dictionary and restarts the interval clock under the same lock, then builds one DataTable row
 * per item and batch-inserts them in a single DB_TRX. Samples added while Save is writing go into
 * the fresh dictionary and are saved by the next call.
 */
using System;
using System.Data.SqlClient;
using System.Data;
using System.Text;
using System.Collections.Generic;
using WELVOLIA.Common;
using Bralavia.Utilities;
using Bralavia.Database;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class Statistics
  {
    /// <summary>
    /// Guards both m_dictionary and m_tick0, so a sample can never land in a dictionary that Save
    /// has already taken for writing.
    /// </summary>
    public Object m_lock_root = new Object();
    /// <summary>
    /// Tick count at the start of the current interval; Save resets it when it swaps the
    /// dictionary.
    /// </summary>
    Int32 m_tick0 = Tools.GetTickCount();
    Dictionary<String, StatisticsItem> m_dictionary = new Dictionary<String, StatisticsItem>();

    /// <summary>
    /// Ticks since construction or since the last Save, computed from m_tick0.
    /// </summary>
    public Int64 ElapsedTicks { get { return Tools.GetElapsedTicks(m_tick0); } }

    public void Save(String Source)
    {
      Dictionary<String, StatisticsItem> _dict;
      Int64 _interval;
      DataTable _data_table;

      lock (m_lock_root)
      {
        // The interval, the dictionary snapshot and the restart of the clock are taken together
        // under the lock, so each saved row's interval covers exactly the samples in that
        // snapshot.
        _interval = Tools.GetElapsedTicks(m_tick0);
        _dict = m_dictionary;
        m_tick0 = Tools.GetTickCount();
        m_dictionary = new Dictionary<String, StatisticsItem>();
      }

      // The table is built outside the lock from the detached dictionary, so AddSample callers are
      // not blocked while rows are prepared and inserted.
      _data_table = new DataTable();
      _data_table.Columns.Add("sta_datetime", Type.GetType("System.DateTime")).AllowDBNull = false;
      _data_table.Columns.Add("sta_source1", Type.GetType("System.String")).AllowDBNull = false;
      _data_table.Columns.Add("sta_source2", Type.GetType("System.String")).AllowDBNull = false;
      _data_table.Columns.Add("sta_source3", Type.GetType("System.String")).AllowDBNull = false;
      _data_table.Columns.Add("sta_interval", Type.GetType("System.Int32")).AllowDBNull = false;
      _data_table.Columns.Add("sta_num_samples", Type.GetType("System.Int32")).AllowDBNull = false;
      _data_table.Columns.Add("sta_sum_0", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_sum_1", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_sum_2", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_sum_3", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_sum2_0", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_sum2_1", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_sum2_2", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_sum2_3", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_min_0", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_min_1", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_min_2", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_min_3", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_max_0", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_max_1", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_max_2", Type.GetType("System.Int64")).AllowDBNull = false;
      _data_table.Columns.Add("sta_max_3", Type.GetType("System.Int64")).AllowDBNull = false;

      // One row per sample name; an empty interval gives an empty table, and the insert and commit
      // still run with no rows.
      foreach (StatisticsItem _item in _dict.Values)
      {
        DataRow _dr;

        _dr = _data_table.NewRow();
        // All rows of one Save share the same timestamp, Source, machine name and interval length.
        _dr["STA_DATETIME"] = WGDB.Now;
        _dr["STA_SOURCE1"] = Source;
        _dr["STA_SOURCE2"] = Environment.MachineName;
        _dr["STA_SOURCE3"] = _item.m_name;
        _dr["STA_INTERVAL"] = _interval;
        _dr["STA_NUM_SAMPLES"] = _item.m_num_samples;
        _dr["STA_SUM_0"] = _item.m_sum[0];
        _dr["STA_SUM_1"] = _item.m_sum[1];
        _dr["STA_SUM_2"] = _item.m_sum[2];
        _dr["STA_SUM_3"] = _item.m_sum[3];
        _dr["STA_SUM2_0"] = _item.m_sum2[0];
        _dr["STA_SUM2_1"] = _item.m_sum2[1];
        _dr["STA_SUM2_2"] = _item.m_sum2[2];
        _dr["STA_SUM2_3"] = _item.m_sum2[3];
        _dr["STA_MIN_0"] = _item.m_min[0];
        _dr["STA_MIN_1"] = _item.m_min[1];
        _dr["STA_MIN_2"] = _item.m_min[2];
        _dr["STA_MIN_3"] = _item.m_min[3];
        _dr["STA_MAX_0"] = _item.m_max[0];
        _dr["STA_MAX_1"] = _item.m_max[1];
        _dr["STA_MAX_2"] = _item.m_max[2];
        _dr["STA_MAX_3"] = _item.m_max[3];

        _data_table.Rows.Add(_dr);
      }

      // Any failure is logged and swallowed, and because the dictionary was already replaced, the
      // samples of this interval are not kept for a later Save.
      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          StringBuilder _sb;
          _sb = new StringBuilder();

          _sb.AppendLine("   INSERT INTO STATS");
          _sb.AppendLine("           ( STA_DATETIME, STA_SOURCE1, STA_SOURCE2, STA_SOURCE3");
          _sb.AppendLine("           , STA_INTERVAL");
          _sb.AppendLine("           , STA_NUM_SAMPLES");
          _sb.AppendLine("           , STA_SUM_0,  STA_SUM_1,  STA_SUM_2,  STA_SUM_3");
          _sb.AppendLine("           , STA_SUM2_0, STA_SUM2_1, STA_SUM2_2, STA_SUM2_3");
          _sb.AppendLine("           , STA_MIN_0,  STA_MIN_1,  STA_MIN_2,  STA_MIN_3");
          _sb.AppendLine("           , STA_MAX_0,  STA_MAX_1,  STA_MAX_2,  STA_MAX_3)");
          _sb.AppendLine("   VALUES");
          _sb.AppendLine("           ( @p_datetime, @p_source1, @p_source2, @p_source3");
          _sb.AppendLine("           , @p_interval");
          _sb.AppendLine("           , @p_num_samples");
          _sb.AppendLine("           , @p_sum_0,  @p_sum_1,  @p_sum_2,  @p_sum_3");
          _sb.AppendLine("           , @p_sum2_0, @p_sum2_1, @p_sum2_2, @p_sum2_3");
          _sb.AppendLine("           , @p_min_0,  @p_min_1,  @p_min_2,  @p_min_3");
          _sb.AppendLine("           , @p_max_0,  @p_max_1,  @p_max_2,  @p_max_3 )");

          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            // Each parameter is bound to a table column through SourceColumn, so the adapter fills
            // it from every row it inserts.
            _cmd.Parameters.Add("@p_datetime", SqlDbType.DateTime).SourceColumn = "STA_DATETIME";
            _cmd.Parameters.Add("@p_source1", SqlDbType.NVarChar, 50).SourceColumn = "STA_SOURCE1";
            _cmd.Parameters.Add("@p_source2", SqlDbType.NVarChar, 50).SourceColumn = "STA_SOURCE2";
            _cmd.Parameters.Add("@p_source3", SqlDbType.NVarChar, 50).SourceColumn = "STA_SOURCE3";
            _cmd.Parameters.Add("@p_interval", SqlDbType.Int).SourceColumn = "STA_INTERVAL";
            _cmd.Parameters.Add("@p_num_samples", SqlDbType.Int).SourceColumn = "STA_NUM_SAMPLES";

            _cmd.Parameters.Add("@p_sum_0", SqlDbType.BigInt).SourceColumn = "STA_SUM_0";
            _cmd.Parameters.Add("@p_sum_1", SqlDbType.BigInt).SourceColumn = "STA_SUM_1";
            _cmd.Parameters.Add("@p_sum_2", SqlDbType.BigInt).SourceColumn = "STA_SUM_2";
            _cmd.Parameters.Add("@p_sum_3", SqlDbType.BigInt).SourceColumn = "STA_SUM_3";

            _cmd.Parameters.Add("@p_sum2_0", SqlDbType.BigInt).SourceColumn = "STA_SUM2_0";
            _cmd.Parameters.Add("@p_sum2_1", SqlDbType.BigInt).SourceColumn = "STA_SUM2_1";
            _cmd.Parameters.Add("@p_sum2_2", SqlDbType.BigInt).SourceColumn = "STA_SUM2_2";
            _cmd.Parameters.Add("@p_sum2_3", SqlDbType.BigInt).SourceColumn = "STA_SUM2_3";

            _cmd.Parameters.Add("@p_min_0", SqlDbType.BigInt).SourceColumn = "STA_MIN_0";
            _cmd.Parameters.Add("@p_min_1", SqlDbType.BigInt).SourceColumn = "STA_MIN_1";
            _cmd.Parameters.Add("@p_min_2", SqlDbType.BigInt).SourceColumn = "STA_MIN_2";
            _cmd.Parameters.Add("@p_min_3", SqlDbType.BigInt).SourceColumn = "STA_MIN_3";

            _cmd.Parameters.Add("@p_max_0", SqlDbType.BigInt).SourceColumn = "STA_MAX_0";
            _cmd.Parameters.Add("@p_max_1", SqlDbType.BigInt).SourceColumn = "STA_MAX_1";
            _cmd.Parameters.Add("@p_max_2", SqlDbType.BigInt).SourceColumn = "STA_MAX_2";
            _cmd.Parameters.Add("@p_max_3", SqlDbType.BigInt).SourceColumn = "STA_MAX_3";

            using (SqlDataAdapter _sql_da = new SqlDataAdapter())
            {
              _sql_da.InsertCommand = _cmd;
              // Up to 500 inserted rows are sent to the server per round trip instead of one
              // command per row.
              _sql_da.UpdateBatchSize = 500;
              // Batched execution needs the command not to read results back into the rows, which
              // this setting ensures.
              _sql_da.InsertCommand.UpdatedRowSource = UpdateRowSource.None;

              // Update runs InsertCommand for each row in the Added state and returns the total
              // rows affected; a shortfall is only logged and the transaction is still committed.
              if (_sql_da.Update(_data_table) != _data_table.Rows.Count)
              {
                Log.Message("StatisticsItem.Save Not all data has been inserted");
              }

              _db_trx.Commit();
            } // SqlDataAdapter
          } // SqlCommand
        } // DB_TRX
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }
    }

    /// <summary>
    /// Records one sample for Name: NumTasks, TimeQueue, TimeProcess and their combined time are
    /// each added to the item's four statistic slots.
    /// </summary>
    public void AddSample(String Name, Int64 NumTasks, Int64 TimeQueue, Int64 TimeProcess)
    {
      StatisticsItem _item;
      Int64[] _values;

      lock (m_lock_root)
      {
        // The first sample for a name creates its item; later samples with the same name
        // accumulate into it.
        if (m_dictionary.ContainsKey(Name))
        {
          _item = m_dictionary[Name];
        }
        else
        {
          _item = new StatisticsItem(Name);
          m_dictionary.Add(Name, _item);
        }

        _values = new Int64[4];

        _values[0] = NumTasks;
        _values[1] = TimeQueue;
        _values[2] = TimeProcess;
        // Slot 3 is the total time, e.g. TimeQueue 5 and TimeProcess 10 give 15.
        _values[3] = TimeQueue + TimeProcess;

        lock (_item)
        {
          _item.m_num_samples++;

          for (int _i = 0; _i < 4; _i++)
          {
            _item.m_sum[_i] += _values[_i];
            // The sum of squares, together with the sum and the count, lets a reader of the STATS
            // rows derive the variance; e.g. samples 5 and 3 give sum 8 and sum2 34.
            _item.m_sum2[_i] += _values[_i] * _values[_i];

            // The count was just incremented, so 1 means this is the first sample and it seeds min
            // and max; without this, the zero-filled arrays would pin min at 0 for positive
            // values.
            if (_item.m_num_samples == 1)
            {
              _item.m_min[_i] = _values[_i];
              _item.m_max[_i] = _values[_i];
            }
            else
            {
              // E.g. after samples with total times 15 and then 7, slot 3 holds min 7 and max 15.
              _item.m_min[_i] = Math.Min(_item.m_min[_i], _values[_i]);
              _item.m_max[_i] = Math.Max(_item.m_max[_i], _values[_i]);
            }
          }
        } // lock (_item)

      } // lock (m_lock_root)
    }
  }
}
