/*
 * Loads every RESERVED_TERMINAL_CONFIGURATION row into an in-memory DataTable keyed by holder
 * level when constructed, then serves reads and saves against that table. Read wraps the loaded
 * table in a configuration response. Save merges each requested level into the table, adding rows
 * for unseen levels and editing rows for known ones, then writes the changes through the
 * SqlDataAdapter and commits. All commands share the one DB_TRX created in the constructor, so the
 * select, the writes and the commit run on the same connection and transaction.
 */
namespace WELVOLIA.Common.ReservedTerminal
{
  using System;
  using System.Data;
  using System.Data.SqlClient;
  using System.Text;
  using Utilities;
  using Bralavia.Database;

  public class ReservedTerminalConfigurationService : IReservedTerminalConfigurationService, IDisposable
  {
    /// <summary>
    /// Its select fills m_table, and its insert and update commands write back Added and Modified
    /// rows; no delete command is set.
    /// </summary>
    private SqlDataAdapter m_adapter;
    /// <summary>
    /// Loaded once in the constructor; Read never queries again, so it reflects the loaded rows
    /// plus any changes made by Save.
    /// </summary>
    private DataTable m_table;
    /// <summary>
    /// Transaction every command is bound to; Save commits it.
    /// </summary>
    private DB_TRX m_db_trx;

    /// <summary>
    /// The commands must be built after m_db_trx exists, because each takes its connection and
    /// transaction from it.
    /// </summary>
    public ReservedTerminalConfigurationService()
    {
      DataColumn[] m_primary_keys;

      m_db_trx = new DB_TRX();
      m_table = new DataTable();
      m_primary_keys = new DataColumn[1];

      m_adapter = new SqlDataAdapter();
      m_adapter.SelectCommand = GetReadCommand();
      m_adapter.InsertCommand = GetCreateCommand();
      m_adapter.UpdateCommand = GetUpdateCommand();

      // Fill runs the select right away, so constructing the service already queries the database,
      // and a failing query throws from the constructor.
      m_adapter.Fill(m_table);

      // The primary key on holder level is what lets Find use Rows.Find; without it Rows.Find
      // throws MissingPrimaryKeyException.
      m_primary_keys[0] = m_table.Columns["RTC_HOLDER_LEVEL"];
      m_table.PrimaryKey = m_primary_keys;
    }

    /// <summary>
    /// Save
    /// </summary>
    /// <param name="request"></param>
    /// <returns></returns>
    public ReservedTerminalResponseBase Save(ReservedTerminalSaveRequest request)
    {
      DataRow _rowFind;

      try
      {
        // Levels absent from the request stay untouched; if the request repeats a level, the first
        // entry creates the row and the later one updates it, so the last values win.
        foreach (AccountTimeLevel accountTimeLevel in request.TimeLevels)
        {
          _rowFind = Find(accountTimeLevel.LevelId);

          if (_rowFind == null)
          {
            Create(accountTimeLevel);
          }
          else
          {
            Update(accountTimeLevel, _rowFind);
          }
        }

        // Rows added by Create go through the insert command and rows changed by Update through
        // the update command.
        m_adapter.Update(m_table);

        // Commit runs only after every row is written; an exception in the loop, the write or the
        // commit skips it and falls to the catch.
        m_db_trx.Commit();

        return ReservedTerminalResponseBaseFactory.Create(1, "Transaction complete", true);
      }
      catch (Exception ex)
      {
        // Any failure is returned as code -1 with the exception message instead of being thrown.
        return ReservedTerminalResponseBaseFactory.Create(-1, ex.Message, false);
      }
    }
    /// <summary>
    /// Read
    /// </summary>
    /// <returns></returns>
    public ReservedTerminalResponseBase Read()
    {
      try
      {
        // Built from the already loaded m_table; see ReservedTerminalConfigurationFactory for how
        // rows map to levels.
        return ReservedTerminalResponseBaseFactory.Create(m_table);
      }
      catch (Exception ex)
      {
        return ReservedTerminalResponseBaseFactory.Create(-1, ex.Message, false);
      }
    }

    /// <summary>
    /// Dispose instances
    /// </summary>
    public void Dispose()
    {
      // Each field is nulled after disposal, so a second Dispose call skips all three.
      if (m_table != null)
      {
        m_table.Dispose();
        m_table = null;
      }

      if (m_adapter != null)
      {
        m_adapter.Dispose();
        m_adapter = null;
      }

      if (m_db_trx != null)
      {
        m_db_trx.Dispose();
        m_db_trx = null;
      }
    }

    /// <summary>
    /// Command select text
    /// </summary>
    /// <returns></returns>
    private SqlCommand GetReadCommand()
    {
      StringBuilder _builder;
      _builder = new StringBuilder();
      // No WHERE clause: every row is cached.
      _builder.Append("SELECT RTC_HOLDER_LEVEL               ");
      _builder.Append("      ,RTC_MINUTES                    ");
      _builder.Append("      ,RTC_TERMINAL_LIST              ");
      _builder.Append("      ,RTC_SELECTED_TERMINALS         ");
      _builder.Append("      ,RTC_CREATE_DATE                ");
      _builder.Append("      ,RTC_UPDATE_DATE                ");
      _builder.Append("      ,RTC_ENABLED                    ");
      _builder.Append("      ,RTC_COIN_IN                    ");
      _builder.Append("      ,RTC_STATUS                     ");
      _builder.Append("FROM RESERVED_TERMINAL_CONFIGURATION  ");

      return new SqlCommand(_builder.ToString(), m_db_trx.SqlTransaction.Connection, m_db_trx.SqlTransaction);
    }

    /// <summary>
    /// Command insert text 
    /// </summary>
    /// <returns></returns>
    private SqlCommand GetCreateCommand()
    {
      StringBuilder _builder;

      _builder = new StringBuilder();
      // Each parameter's SourceColumn names the DataRow column the adapter reads its value from.
      _builder.Append("INSERT INTO RESERVED_TERMINAL_CONFIGURATION   ");
      _builder.Append("       (RTC_HOLDER_LEVEL                      ");
      _builder.Append("       ,RTC_MINUTES                           ");
      _builder.Append("       ,RTC_TERMINAL_LIST                     ");
      _builder.Append("       ,RTC_SELECTED_TERMINALS                ");
      _builder.Append("       ,RTC_CREATE_DATE                       ");
      _builder.Append("       ,RTC_UPDATE_DATE                       ");
      _builder.Append("       ,RTC_ENABLED                           ");
      _builder.Append("       ,RTC_COIN_IN                           ");
      _builder.Append("       ,RTC_STATUS)                           ");
      _builder.Append("       VALUES                                 ");
      _builder.Append("       (@pHolderLevel                         ");
      _builder.Append("       ,@pMinutes                             ");
      _builder.Append("       ,@pTerminalList                        ");
      _builder.Append("       ,@pSelectedTerminals                   ");
      _builder.Append("       ,@pCreateDate                          ");
      _builder.Append("       ,@pUpdateDate                          ");
      _builder.Append("       ,@pEnabled                             ");
      _builder.Append("       ,@pCoinIn                              ");
      _builder.Append("       ,@pStatus)                             ");

      SqlCommand _command;

      _command = new SqlCommand(_builder.ToString(), m_db_trx.SqlTransaction.Connection, m_db_trx.SqlTransaction);
      _command.Parameters.Add("@pHolderLevel", SqlDbType.Int).SourceColumn = "RTC_HOLDER_LEVEL";
      _command.Parameters.Add("@pMinutes", SqlDbType.Int).SourceColumn = "RTC_MINUTES";
      _command.Parameters.Add("@pTerminalList", SqlDbType.Xml).SourceColumn = "RTC_TERMINAL_LIST";
      _command.Parameters.Add("@pSelectedTerminals", SqlDbType.Xml).SourceColumn = "RTC_SELECTED_TERMINALS";
      _command.Parameters.Add("@pCreateDate ", SqlDbType.DateTime).SourceColumn = "RTC_CREATE_DATE";
      _command.Parameters.Add("@pUpdateDate", SqlDbType.DateTime).SourceColumn = "RTC_UPDATE_DATE";
      _command.Parameters.Add("@pEnabled", SqlDbType.Bit).SourceColumn = "RTC_ENABLED";
      _command.Parameters.Add("@pCoinIn", SqlDbType.Decimal).SourceColumn = "RTC_COIN_IN";
      _command.Parameters.Add("@pStatus", SqlDbType.Decimal).SourceColumn = "RTC_STATUS";

      return _command;
    }

    /// <summary>
    /// Command update text
    /// </summary>
    /// <returns></returns>
    private SqlCommand GetUpdateCommand()
    {
      StringBuilder _builder;

      _builder = new StringBuilder();
      // RTC_CREATE_DATE and RTC_STATUS keep their stored values, and the row is located by
      // RTC_HOLDER_LEVEL, which is never changed.
      _builder.Append("UPDATE  RESERVED_TERMINAL_CONFIGURATION  SET         ");
      _builder.Append("        RTC_MINUTES = @pMinutes                      ");
      _builder.Append("       ,RTC_TERMINAL_LIST = @pTerminalList           ");
      _builder.Append("       ,RTC_SELECTED_TERMINALS = @pSelectedTerminals ");
      _builder.Append("       ,RTC_UPDATE_DATE =  @pUpdateDate              ");
      _builder.Append("       ,RTC_ENABLED =  @pEnabled                     ");
      _builder.Append("       ,RTC_COIN_IN =  @pCoinIn                      ");
      _builder.Append("WHERE   RTC_HOLDER_LEVEL = @pHolderLevel             ");

      SqlCommand _command;

      _command = new SqlCommand(_builder.ToString(), m_db_trx.SqlTransaction.Connection, m_db_trx.SqlTransaction);
      _command.Parameters.Add("@pHolderLevel", SqlDbType.Int).SourceColumn = "RTC_HOLDER_LEVEL";
      _command.Parameters.Add("@pMinutes", SqlDbType.Int).SourceColumn = "RTC_MINUTES";
      _command.Parameters.Add("@pTerminalList", SqlDbType.Xml).SourceColumn = "RTC_TERMINAL_LIST";
      _command.Parameters.Add("@pSelectedTerminals", SqlDbType.Xml).SourceColumn = "RTC_SELECTED_TERMINALS";
      _command.Parameters.Add("@pUpdateDate", SqlDbType.DateTime).SourceColumn = "RTC_UPDATE_DATE";
      _command.Parameters.Add("@pEnabled", SqlDbType.Bit).SourceColumn = "RTC_ENABLED";
      _command.Parameters.Add("@pCoinIn", SqlDbType.Decimal).SourceColumn = "RTC_COIN_IN";

      return _command;
    }

    /// <summary>
    /// Find row by holder level
    /// </summary>
    /// <param name="levelType"> Holder level</param>
    /// <returns> DataRow</returns>
    private DataRow Find(int levelType)
    {
      // Returns the row whose primary key equals levelType, or null if there is none; Save uses
      // this to choose between Create and Update.
      return m_table.Rows.Find(new object[] { levelType });
    }

    /// <summary>
    /// Create new row in dataTable 
    /// </summary>
    /// <param name="accountTimeLevel"></param>
    private void Create(AccountTimeLevel accountTimeLevel)
    {
      // The row joins the table in the Added state at Rows.Add, which marks it for the insert
      // command.
      DataRow _row = m_table.NewRow();
      _row["RTC_HOLDER_LEVEL"] = accountTimeLevel.LevelId;
      _row["RTC_MINUTES"] = accountTimeLevel.Minutes;
      _row["RTC_TERMINAL_LIST"] = accountTimeLevel.TerminalList;
      // The level's Terminals are wrapped by ProviderListFactory and serialized with
      // XmlSerializationHelper.CleanSerialize; a null Terminals list still yields a ProviderList,
      // whose array is null.
      _row["RTC_SELECTED_TERMINALS"] = XmlSerializationHelper.CleanSerialize(ProviderListFactory.Create(accountTimeLevel.Terminals));
      _row["RTC_CREATE_DATE"] = WGDB.Now;
      _row["RTC_UPDATE_DATE"] = WGDB.Now;
      _row["RTC_ENABLED"] = accountTimeLevel.Enabled;
      _row["RTC_COIN_IN"] = accountTimeLevel.CoinIn;
      // New rows start with status 1, which the update command never rewrites.
      _row["RTC_STATUS"] = 1;
      // A holder level that already exists would break the primary key constraint and throw, which
      // is why Save calls Find first.
      m_table.Rows.Add(_row);
    }

    /// <summary>
    /// Editing a loaded row moves it to the Modified state, so the adapter sends it through the
    /// update command.
    /// </summary>
    private void Update(AccountTimeLevel accountTimeLevel, DataRow rowFind)
    {
      rowFind["RTC_MINUTES"] = accountTimeLevel.Minutes;
      rowFind["RTC_TERMINAL_LIST"] = accountTimeLevel.TerminalList;
      rowFind["RTC_SELECTED_TERMINALS"] = XmlSerializationHelper.CleanSerialize(ProviderListFactory.Create(accountTimeLevel.Terminals));
      rowFind["RTC_UPDATE_DATE"] = WGDB.Now;
      rowFind["RTC_ENABLED"] = accountTimeLevel.Enabled;
      rowFind["RTC_COIN_IN"] = accountTimeLevel.CoinIn;
    }
  }
}
