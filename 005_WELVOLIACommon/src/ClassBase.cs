/*
 * Base for entities that persist themselves through overridable DB_ methods. Read and Save without
 * arguments open their own DB_TRX, Save committing only when the transactional Save succeeds,
 * while the overloads taking a SqlTransaction leave commit to the caller. DB_Save sends new items
 * to DB_Insert and others to DB_Update, and every base DB_ method returns false until a subclass
 * overrides it.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.Common
{
  public class ClassBase
  {
    public struct BaseConstants
    {
      internal const Int64 Id = -1;
      internal const Int32 Int = 0;
      internal readonly static Decimal Decimal = 0;
      internal const String Text = "";
    }

    /// <summary>
    /// A fresh instance has Id 0, so it counts as new only after Initialize sets Id to -1.
    /// </summary>
    public Boolean IsNew
    {
      get
      {
        return (this.Id == ClassBase.BaseConstants.Id);
      }
    }

    public Int64 Id { get; set; }

    // PURPOSE: Read the item from data base.
    // 
    public virtual Boolean Read()
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        // Nothing is committed; the transaction only scopes the read.
        return DB_Read(_trx.SqlTransaction);
      }
    } // Read

  
    public virtual Boolean Read(SqlTransaction SqlTrx)
    {
      return DB_Read(SqlTrx);
    } // Read

    public virtual Boolean Save()
    {
      using (DB_TRX _trx = new DB_TRX())
      {
        if (Save(_trx.SqlTransaction))
        {
          return _trx.Commit();
        }
      }

      return false;
    } // Save

    public virtual Boolean Save(SqlTransaction SqlTrx)
    {
      return DB_Save(SqlTrx);
    } // Save

    internal virtual void Initialize()
    {
      this.Id = ClassBase.BaseConstants.Id;
    } // Initialize

    internal virtual Boolean DB_Read(SqlTransaction SqlTrx)
    {
      return false;
    }

    internal virtual Boolean DB_ReadList(SqlTransaction SqlTrx)
    {
      return false;
    }

    internal virtual Boolean DB_Save(SqlTransaction SqlTrx)
    {
      if (this.IsNew)
      {
        return DB_Insert(SqlTrx);
      }

      return DB_Update(SqlTrx);
    } // DB_Save

    internal virtual Boolean DB_Insert(SqlTransaction SqlTrx)
    {
      return false;
    } // DB_Insert

    internal virtual Boolean DB_Update(SqlTransaction SqlTrx)
    {
      return false;
    } // DB_Update

    internal virtual Boolean DB_Delete(SqlTransaction SqlTrx)
    {
      return false;
    } // DB_Delete

  } // ClassBase
} // WELVOLIA.Common
