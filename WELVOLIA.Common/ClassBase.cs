/*
 * Base for entities persisted with hand-written SQL. An Id of -1 marks an object not yet stored,
 * and Save sends it to DB_Insert or DB_Update by that flag. Read and Save each come in two forms:
 * one opens its own DB_TRX and one joins the caller's transaction. Subclasses override the DB_
 * methods and the query builders, whose defaults return false or throw. ReadList maps the rows of
 * a query to T by copying columns onto public properties of the same name.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using System.Reflection;

using WELVOLIA.Common.Domain;

using Bralavia.Database;
using Bralavia.Constants.Legacy;

namespace WELVOLIA.Common
{
  /// <summary>
  /// Binds T to EmptyEntity for subclasses that use no typed entity.
  /// </summary>
  public abstract class ClassBase : ClassBase<EmptyEntity>
  { }

  public abstract class ClassBase<T> where T : BaseEntity, new()
  {
    #region "Constants"

    /// <summary>
    /// Sentinel and default values; an Id of -1 is what IsNew tests for.
    /// </summary>
    public struct BaseConstants
    {
      internal const Int64  Id    = -1;
      internal const Int32  Int   = 0;
      internal const Decimal Decimal = 0;
      internal const String Text  = "";
    }

    #endregion
    #region Attributes

    internal System.Collections.Generic.List<Object> m_data;
    #endregion

    #region Properties

    /// <summary>
    /// Get the state of element
    /// </summary>
    public Boolean IsNew
    {
      get
      {
        // A new object has Id 0 from the auto-property, so it counts as new only after Initialize
        // has set Id to -1.
        return (Id == BaseConstants.Id);
      }
    }

    /// <summary>
    /// Identificator on database
    /// </summary>
    public Int64 Id { get; set; }

    #endregion

    #region Public Methods

    /// <summary>
    /// Read this object from its Id number
    /// </summary>
    public virtual Boolean Read()
    {
      using (DB_TRX _sql_trx = new DB_TRX())
      {
        return DB_Read(_sql_trx.SqlTransaction);
      }
    }
    /// <summary>
    /// Read this object from its Id number
    /// </summary>
    /// <param name="SqlTrx">Sql transaction associated</param>
    public virtual Boolean Read(SqlTransaction SqlTrx)
    {
      return DB_Read(SqlTrx);
    }
    /// <summary>
    /// Returns the first mapped row, or null when the query yields no rows.
    /// </summary>
    protected virtual T Read(String query)
    {
      var lResult = (System.Collections.Generic.List<T>)ReadList(query);
      if (lResult != null
       && lResult.Count > 0)
        return lResult[0];
      return default(T);
    }
    /// <summary>
    /// Runs the query text as given in a new DB_TRX, on that transaction's connection. The list is
    /// fully read before the transaction is disposed.
    /// </summary>
    protected virtual System.Collections.Generic.IEnumerable<T> ReadList(String query)
    {
      System.Collections.Generic.List<T> _result_list = null;
      using (DB_TRX _trx = new DB_TRX())
      {
        using (SqlCommand _sql_cmd = new SqlCommand(query, _trx.SqlTransaction.Connection, _trx.SqlTransaction))
        {
          using (SqlDataReader _datareader = _sql_cmd.ExecuteReader())
          {
            _result_list = new System.Collections.Generic.List<T>();
            _result_list = DataReaderMapToList<T>(_datareader);
        }
      }
    }
      return _result_list;
    }

    /// <summary>
    /// Save this object
    /// </summary>
    public virtual Boolean Save()
    {
      // Commits only when Save(trx) returns true, then returns the result of Commit itself. A
      // false save returns false without committing.
      using (DB_TRX _sql_trx = new DB_TRX())
      {
        if (Save(_sql_trx.SqlTransaction))
        {

          return _sql_trx.Commit();
        }
      }

      return false;
    }

    /// <summary>
    /// Save this object
    /// </summary>
    /// <param name="SqlTrx">Sql transaction associated</param>
    public virtual Boolean Save(SqlTransaction SqlTrx)
    {
      return DB_Save(SqlTrx);
    }
    #endregion //public methods

    #region "Abstract methods"
    /// <summary>
    /// The default query builders throw until a subclass overrides them.
    /// </summary>
    protected virtual String DB_SelectQuery(Bralavia.Constants.Legacy.ClassBase.SqlQueryType Type)
    {
      throw new Exception("The select query must be declared");
    }
    protected virtual String DB_InsertQuery()
    {
      throw new Exception("The insert query must be declared");
    }
    protected virtual String DB_UpdateQuery()
    {
      throw new Exception("The update query must be declared");
    }
    protected virtual String DB_DeleteQuery()
    {
      throw new Exception("The delete query must be declared");
    }
    #endregion 
    #region Internal methods

    internal virtual void Initialize()
    {
      this.Id = BaseConstants.Id;
    }

    internal virtual Boolean DB_Read(SqlTransaction SqlTrx)
    {
      return false;
    }
    internal virtual Boolean DB_ReadList(SqlTransaction SqlTrx)
    {
      return false;
    }

    /// <summary>
    /// Routes by IsNew: an Id of -1 inserts and any other Id updates. Both defaults return false,
    /// so Save fails unless a subclass overrides them.
    /// </summary>
    internal virtual Boolean DB_Save(SqlTransaction SqlTrx)
    {
      if (this.IsNew)
        return this.DB_Insert(SqlTrx);
      else
        return this.DB_Update(SqlTrx);
    }

    internal virtual Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      return false;
    }

    internal virtual Boolean DB_Update(SqlTransaction SqlTrx)
    {
      return false;
    }

    internal virtual Boolean DB_Delete(SqlTransaction SqlTrx)
    {
      return false;
    }
    #endregion //internal methods

    #region private methods

    /// <summary>
    /// For each row, creates a new T and copies every column whose name equals a public property
    /// name. DBNull values are skipped, which leaves the property's default. SetValue needs the
    /// column's CLR type to be assignable to the property, for example an int column to an Int32
    /// property.
    /// </summary>
    private static System.Collections.Generic.List<T> DataReaderMapToList<T>(IDataReader dr)
    {
      System.Collections.Generic.List<T> list = new System.Collections.Generic.List<T>();
      T obj = default(T);
      while (dr.Read())
      {
        obj = Activator.CreateInstance<T>();
        foreach (PropertyInfo prop in obj.GetType().GetProperties())
        {
          if (HasColumn(dr, prop.Name))
          {
            if (!object.Equals(dr[prop.Name], DBNull.Value))
            {
              prop.SetValue(obj, dr[prop.Name], null);
            }
          }
        }
        list.Add(obj);
      }
      return list;
    }
    /// <summary>
    /// Matches column names by exact, case-sensitive comparison against the reader's schema table.
    /// The table is scanned once per property per row.
    /// </summary>
    static bool HasColumn(IDataReader reader, string column_name)
    {
      foreach (DataRow row in reader.GetSchemaTable().Rows)
      {
        if (row["ColumnName"].ToString() == column_name)
        {
          return true;
        }
      }
      return false;
    }
    #endregion
  }
}
