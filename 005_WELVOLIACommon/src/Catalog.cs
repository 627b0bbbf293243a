/*
 * Reads catalog data from the CATALOGS and CATALOG_ITEMS tables. Each query opens its own DB_TRX
 * and runs a parameterized command on that transaction's connection. GetCatalogItems loads the
 * enabled items of one system type into Catalog_Item objects. GetCatalogItemName builds on it by
 * fetching that list again and scanning it for one id. GetCatalog looks up a single catalog id for
 * a system type, and the class holds no fields, so the methods can be called in any order.
 */
namespace WELVOLIA.Common
{
    using System;
    using System.Collections.Generic;
    using System.Data;
    using System.Data.SqlClient;
    using System.Text;

    public class Catalog
    {
        /// <summary>
        /// Takes the system type as a plain int, so any value may be passed, not only
        /// CatalogSystemType members.
        /// </summary>
        public void GetCatalog(int SystemType)
        {
            long _catalog_id;
            StringBuilder _sb;

            // -1 marks no match: it stays when ExecuteScalar returns null (no row) or DBNull (a
            // NULL CAT_ID).
            _catalog_id = -1;

            using (DB_TRX _db_trx = new DB_TRX())
            {
                _sb = new StringBuilder();
                _sb.AppendLine("     SELECT   CAT_ID ");
                _sb.AppendLine("       FROM   CATALOGS ");
                _sb.AppendLine("      WHERE   CAT_SYSTEM_TYPE  =  @pSystemType ");

                // The command gets both the connection and the transaction of _db_trx; SqlClient
                // will not run a command on a connection with an open transaction unless that
                // transaction is set on it.
                using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                {
                    _sql_command.Parameters.Add("@pSystemType", SqlDbType.Int).Value = SystemType;

                    // ExecuteScalar reads only the first column of the first row, so if several
                    // catalogs share a system type only one id is taken.
                    Object _obj = _sql_command.ExecuteScalar();

                    if ((_obj != null) && (_obj != DBNull.Value))
                    {
                        _catalog_id = Convert.ToInt64(_obj);
                    }
                }
            }
        }
        //------------------------------------------------------------------------------
        // PURPOSE : Retrieves all __Catalog__Items__ given a __Catalog__Type__.
        // 
        //  PARAMS :
        //      - INPUT : SystemType
        //      - OUTPUT : N/A.
        // 
        // RETURNS :
        //      - List<Catalog_Item>: List with all fetched items
        public List<Catalog_Item> GetCatalogItems(CatalogSystemType SystemType)
        {
            List<Catalog_Item> _catalog_items;
            StringBuilder _sb;

            // Created before the query so callers get an empty list, not null, when nothing
            // matches.
            _catalog_items = new List<Catalog_Item>();

            using (DB_TRX _db_trx = new DB_TRX())
            {
                _sb = new StringBuilder();
                _sb.AppendLine("  SELECT   CAI_ID, CAI_NAME, CAT_ID           ");
                _sb.AppendLine("    FROM   CATALOG_ITEMS                      ");
                _sb.AppendLine("    JOIN   CATALOGS                           ");
                _sb.AppendLine("      ON   CAT_ID  =  CAI_CATALOG_ID          ");
                _sb.AppendLine("   WHERE   CAT_SYSTEM_TYPE  =  @pSystemType   ");
                // Only items with CAI_ENABLED set are returned, so disabled items are invisible to
                // GetCatalogItemName as well.
                _sb.AppendLine("     AND   CAI_ENABLED      =  @pEnabled      ");

                using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
                {
                    // The enum is sent as its underlying int to match CAT_SYSTEM_TYPE.
                    _sql_command.Parameters.Add("@pSystemType", SqlDbType.Int).Value = (int)SystemType;
                    _sql_command.Parameters.Add("@pEnabled", SqlDbType.Bit).Value = true;


                    using (SqlDataReader _sql_reader = _sql_command.ExecuteReader())
                    {
                        while (_sql_reader.Read())
                        {
                            Catalog_Item _catalog_item;

                            _catalog_item = new Catalog_Item();
                            // Columns are read by position, so the SELECT order CAI_ID, CAI_NAME,
                            // CAT_ID must be kept. GetInt64 needs both id columns to be bigint.
                            // Description is not selected and keeps the empty string from the
                            // default constructor.
                            _catalog_item.CatalogItemId = _sql_reader.GetInt64(0);
                            _catalog_item.Name = _sql_reader.GetString(1);
                            _catalog_item.CatalogId = _sql_reader.GetInt64(2);

                            _catalog_items.Add(_catalog_item);
                        }
                    }
                }
            }

            return _catalog_items;

        }

        //------------------------------------------------------------------------------
        // PURPOSE : Retrieves a given __CatalogItem__Name__ by providing its __CatalogId__Item__Id__.
        // 
        //  PARAMS :
        //      - INPUT : CatalogId, ItemId
        //
        // RETURNS :
        //      - string: Name of the item, or empty if not found
        public string GetCatalogItemName(CatalogSystemType CatalogId, int ItemId)
        {
            // Runs the full items query again on every call; nothing is cached between calls.
            var _catalog_items = GetCatalogItems(CatalogId);
            foreach (var _item in _catalog_items)
            {
                // ItemId is widened to long for the compare and the first match wins. For example,
                // with items 3 and 7, ItemId 7 returns item 7's name, while ItemId 9 falls through
                // to the empty string.
                if (_item.CatalogItemId == ItemId) return _item.Name;
            }

            return string.Empty;
        }
        public class Catalog_Item
        {
            long catalog_id;
            string name;
            string description;
            long catalog_item_id;

            /// <summary>
            /// Chains to the full constructor with zero ids and empty strings, so Name and
            /// Description start non-null.
            /// </summary>
            public Catalog_Item() : this(0, string.Empty, string.Empty, 0) { }
            /// <summary>
            /// CatalogId arrives as int and is widened into the long property.
            /// </summary>
            public Catalog_Item(int CatalogId, String Name, String Description, long ItemId)
            {
                this.CatalogId = CatalogId;
                this.Name = Name;
                this.Description = Description;
                CatalogItemId = ItemId;
            }

            public long CatalogItemId
            {
                get { return this.catalog_item_id; }
                set { this.catalog_item_id = value; }
            }
            public string Description
            {
                get { return this.description; }
                set { this.description = value; }
            }
            public string Name
            {
                get { return this.name; }
                set { this.name = value; }
            }
            public long CatalogId
            {
                get { return this.catalog_id; }
                set { this.catalog_id = value; }
            }
        }
        public enum CatalogSystemType
        {
            Default = 0,
            ApplyTax = 1,
            RemoveTax = 2,
            ContractType = 3,
            AFIP_GamingTablesType = 4,
            MultiSeatMachineType = 5,
            Vendors = 6
        }
    }

}
