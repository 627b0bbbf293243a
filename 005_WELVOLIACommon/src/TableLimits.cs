using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;


namespace WELVOLIA.Common
{           
  /* Definición de un array de objetos tipo TableLimits. Extendemos de Dictionary. La clave es la ISO_CODE*/
  public class TableLimitsDictionary : Dictionary<String, TableLimitsDictionary.TableLimits>
  {

    /* Clase para definir los atributos de cada divisa de la Mesa. */
    public class TableLimits
    {

      private long m_order;
      private Currency m_min_bet;
      private Currency m_max_bet;

      public long Order
      {
        get { return m_order; }
        set { m_order = value; }
      }

      public Currency MinBet
      {
        get { return m_min_bet; }
        set { m_min_bet = value; }
      }

      public Currency MaxBet
      {
        get { return m_max_bet; }
        set { m_max_bet = value; }
      }

      /// <summary>
      /// Stores the values as given; nothing checks that MinBet is not greater than MaxBet.
      /// </summary>
      public TableLimits(long Order, Currency MinBet, Currency MaxBet)
      {
        this.m_order = Order;
        this.m_min_bet = MinBet;
        this.m_max_bet = MaxBet;
      }
    }


    // Constructor de la clase, recibe el Id de la Mesa.
    public TableLimitsDictionary(Int64 GamingTableId, System.Data.SqlClient.SqlTransaction SqlTrx)
    {
      DataTable _dt_limits;

      _dt_limits = new DataTable();
      _dt_limits = Bralavia.CommonExtended.FeatureChips.ChipsSets.GetCurrenciesAccepted(GamingTableId, SqlTrx);

      foreach (DataRow _dr_limits in _dt_limits.Rows)
      {
        // MIN_BET and MAX_BET are unboxed as decimal before the conversion to Currency; unboxing
        // straight to Currency would throw InvalidCastException.
        Add((string)_dr_limits["ISO_CODE"], new TableLimits((long)_dr_limits["ORDEN"], (Currency)(decimal)_dr_limits["MIN_BET"], (Currency)(decimal)_dr_limits["MAX_BET"]));
      }
    }

    /* Crea un diccionario de límites a partir de una tabla de límites vacía. */
    public Dictionary<String, TableLimits> Create(Int64 GamingTableId)
    {
      DataTable _dt_limits;
      Dictionary<String, TableLimits> _table_limits; 

      _table_limits = new Dictionary<string, TableLimits>();
      _dt_limits = new DataTable();

      // The table is new and has no rows, so the loop never runs and the result is always empty.
      foreach (DataRow _dr_limits in _dt_limits.Rows)
      {
        _table_limits.Add((string)_dr_limits["ISO_CODE"], new TableLimits((long)_dr_limits["ORDEN"], (Currency)_dr_limits["MIN_BET"], (Currency)_dr_limits["MAX_BET"]));
      }

      return _table_limits;
    }
  }
}
