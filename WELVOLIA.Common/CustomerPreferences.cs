/*
 * Represents one row of the CUSTOMER_PREFERENCES_CATALOG table as a mutable object, loading it
 * through the customer-preferences controller and writing it back with parameterized SQL built by
 * hand. An Id of -1 marks an unsaved instance: Save goes through DB_Save to DB_Insert, which
 * stores the generated identity into Id, or to DB_Update when Id is already set. Members that are
 * not given a SqlTransaction open their own DB_TRX, and only the Save and DB_Insert wrappers
 * commit it. The selectable values of a preference come from the catalog controller, keyed by
 * CatalogOptionId. Two helpers parse and rebuild bracketed "[id, name]" value strings.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Accounts.Application.Builders;
using Bralavia.Accounts.Application.BusinessLayer.Accounts.Dtos;
using Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Dtos;
using Bralavia.Accounts.Application.BusinessLayer.PointsAndCredit.Dtos;
using Bralavia.Accounts.Application.Controllers;
using Bralavia.Accounts.Application.Controllers.Interfaces;
using Bralavia.Buckets.Application.BusinessLayer.Dtos;
using Bralavia.Catalogs.Application.BusinessLayer.Catalogs.Dtos;
using Bralavia.Catalogs.Application.Controllers;
using Bralavia.Catalogs.Application.Controllers.Interfaces;
using Bralavia.Customers.Application.BusinessLayer.Customers.Dtos;
using Bralavia.Customers.Application.Controllers.Interfaces;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using Bralavia.Taxes.Application.BusinessLayer.CountryTax.Dto;
using Bralavia.Taxes.Application.BusinessLayer.CountryTax.Dtos;
using Bralavia.Taxes.Application.Controllers.Interfaces;
using Bralavia.Vouchers.Application.BusinessLayers.VoucherGeneration.Dtos;
using Bralavia.Constants.Legacy;
using Bralavia.Database;
using Bralavia.Logger;
using WELVOLIA.Entrances.BlackList.Model;

namespace WELVOLIA.Common
{
    public class CustomerPreferences : IComparable
    {
        /// <summary>
        /// Column ordinals in the order the mapper reads a CUSTOMER_PREFERENCES_CATALOG row.
        /// DB_CustomerPreferencesDataMapper uses the same positions as the literals 0 to 8, so a
        /// change in column order has to be made in both places.
        /// </summary>
        private const int DB_CPC_ID = 0;
        private const int DB_CPC_CATALOG_ITEM_GROUP_ID = 1;
        private const int DB_CPC_CATALOG_OPTION_ID = 2;
        private const int DB_CPC_NAME = 3;
        private const int DB_CPC_AVAILABLE_IN = 4;
        private const int DB_CPC_MANDATORY = 5;
        private const int DB_CPC_STATUS = 6;
        private const int DB_CPC_DESCRIPTION = 7;
        private const int DB_CPC_LAST_UPDATE = 8;

        /// <summary>
        /// Sentinel for an Id that has not come from the database. IsNew compares against it, and
        /// DB_Save uses that to choose INSERT over UPDATE. The parameterless constructor also gives
        /// both catalog ids this value, and a CatalogOptionId of -1 makes Values and AllValues
        /// return an empty list without a query.
        /// </summary>
        public const Int32 DEFAULT_ID_VALUE = -1;
        public const Int32 DEFAULT_INT_VALUE = 0;
        public static readonly decimal DEFAULT_DECIMAL_VALUE = Decimal.Zero;
        public const Int32 DEFAULT_TIME_VALUE = -1;
        public const Int32 DEFAULT_TIME_FROM_VALUE = 0;
        /// <summary>
        /// Evaluates to 1439 (23 * 60 + 59).
        /// </summary>
        public const Int32 DEFAULT_TIME_TO_VALUE = 23 * 60 + 59;

        #region Members
        /// <summary>
        /// Builds a new CatalogsController with a fresh logger on every read, so each access of
        /// Values, AllValues or HasValues works with its own controller instance.
        /// </summary>
        private static ICatalogsController _catalogController
        {
            get
            {
                return new CatalogsController(Log.GetLogger());
            }
        }
        /// <summary>
        /// Also built anew on every read, on top of a new catalog controller. It serves the
        /// id-based constructors and SetMandatoryPreferences.
        /// </summary>
        private static ICustomerPreferencesController _customerPreferencesController
        {
            get
            {
                return new CustomerPreferencesController(_catalogController, Log.GetLogger());
            }
        }
        /// <summary>
        /// True until DB_Insert stores the generated identity, and true again after Reset.
        /// </summary>
        public bool IsNew
        {
            get
            {
                return Id == DEFAULT_ID_VALUE;
            }
        }

        public Int64 Id { get; set; }
        public Int64 CatalogItemGroupId { get; set; }
        public Int64 CatalogOptionId { get; set; }
        public String Name { get; set; }
        public PREF_CUSTOMER_AVAILABLE_IN AvailableIn { get; set; }
        public Boolean IsMandatory { get; set; }
        public Boolean Status { get; set; }
        public String Description { get; set; }
        public DateTime LastUpdate { get; set; }

        /// <summary>
        /// Backing list shared by Values and AllValues. Both getters overwrite it on every read, so
        /// a list assigned through either setter is seen only by reading this field directly.
        /// </summary>
        public List<CatalogItemDto> m_values;

        /// <summary>
        /// Queries the catalog on every read, with no caching. For a CatalogOptionId other than -1
        /// it fetches that option's items under the PrefCustomerCatalogGroup system type and
        /// returns copies of them. A failed result throws InvalidOperationException instead of
        /// returning an empty list.
        /// </summary>
        public List<CatalogItemDto> Values
        {
            get
            {
                if (CatalogOptionId != -1)
                {
                    // The transaction only scopes the read and is disposed without Commit.
                    using (var trx = new DB_TRX())
                    {
                        var _values = _catalogController.CatalogBusinessLogic.GetCatalogItems(CatalogSystemType.PrefCustomerCatalogGroup, CatalogOptionId, true, true, trx.SqlTransaction);

                        if (!_values.Success)
                        {
                            throw new InvalidOperationException("CustomerPreferences --> Values --> GetCatalogItems() operation was not successful.");
                        }

                        m_values = Map(_values.DataOut);
                    }
                }
                else
                {
                    m_values = new List<CatalogItemDto>();
                }

                return m_values;
            }
            set
            {
                m_values = value;
            }
        }


        /// <summary>
        /// Runs the same query as Values except that the fourth argument to GetCatalogItems is
        /// false instead of true, so the two lists can differ in which items they include. It also
        /// replaces m_values, so the field holds whichever list was read last.
        /// </summary>
        public List<CatalogItemDto> AllValues
        {
            get
            {
                if (CatalogOptionId != -1)
                {
                    using (var trx = new DB_TRX())
                    {
                        var _values = _catalogController.CatalogBusinessLogic.GetCatalogItems(CatalogSystemType.PrefCustomerCatalogGroup, CatalogOptionId, true, false, trx.SqlTransaction);

                        if (!_values.Success)
                        {
                            throw new InvalidOperationException("CustomerPreferences --> AllValues --> GetCatalogItems() operation was not successful.");
                        }

                        m_values = Map(_values.DataOut);
                    }
                }
                else
                {
                    m_values = new List<CatalogItemDto>();
                }

                return m_values;
            }
            set
            {
                m_values = value;
            }
        }

        /// <summary>
        /// Copies only CatalogId, CatalogItemId, Enabled, Description and Name into a new DTO. Any
        /// other property keeps its default in the copy, and edits to the returned list leave the
        /// controller's objects untouched.
        /// </summary>
        private CatalogItemDto Map(CatalogItemDto dto)
        {
            return new CatalogItemDto
            {
                CatalogId = dto.CatalogId,
                CatalogItemId = dto.CatalogItemId,
                Enabled = dto.Enabled,
                Description = dto.Description,
                Name = dto.Name
            };
        }

        /// <summary>
        /// Keeps the source order; an empty source gives an empty list.
        /// </summary>
        private List<CatalogItemDto> Map(IList<CatalogItemDto> dtos)
        {
            var dtosTo = new List<CatalogItemDto>();
            foreach (var item in dtos)
            {
                dtosTo.Add(Map(item));
            }
            return dtosTo;
        }

        /// <summary>
        /// Goes through the Values getter, so each check runs a catalog query and can throw the
        /// same InvalidOperationException.
        /// </summary>
        public bool HasValues
        {
            get
            {
                return Values.Count > 0;
            }
        }

        #endregion

        #region IComparable
        /// <summary>
        /// Orders preferences by Name with String.CompareTo, which compares by the current culture.
        /// A null argument returns 1, so null sorts before this instance. An argument of another
        /// type throws InvalidCastException at the cast.
        /// </summary>
        public Int32 CompareTo(Object obj)
        {
            if (obj == null)
            {
                return 1;
            }
            CustomerPreferences otherPreference = (CustomerPreferences)obj;
            if (otherPreference != null)
            {
                return Name.CompareTo(otherPreference.Name);
            }
            else
            {
                return 1;
            }
        } // CompareTo
        #endregion

        #region Constructors
        /// <summary>
        /// Produces an unsaved instance. Id is -1, so IsNew is true, and both catalog ids are -1,
        /// so Values is empty. LastUpdate stays at WGDB.MinDate until a save stamps it.
        /// </summary>
        public CustomerPreferences()
        {
            this.Id = DEFAULT_ID_VALUE;
            this.CatalogItemGroupId = DEFAULT_ID_VALUE;
            this.CatalogOptionId = DEFAULT_ID_VALUE;
            this.Name = String.Empty;
            this.AvailableIn = PREF_CUSTOMER_AVAILABLE_IN.NONE;
            this.IsMandatory = false;
            this.Status = false;
            this.Description = String.Empty;
            this.LastUpdate = WGDB.MinDate;
        }

        /// <summary>
        /// Loads by id through the business logic inside its own DB_TRX, which is disposed without
        /// Commit. An unsuccessful lookup throws InvalidOperationException, so this constructor
        /// never leaves a half-filled object.
        /// </summary>
        public CustomerPreferences(Int64 CustomerPreferencesId)
        {
            using (var trx = new DB_TRX())
            {
                var customerPreferences = _customerPreferencesController.CustomerPreferencesBusinessLogic.GetById(CustomerPreferencesId, trx.SqlTransaction);

                if (customerPreferences.Success)
                {
                    this.Id = customerPreferences.DataOut.Id;
                    this.CatalogItemGroupId = customerPreferences.DataOut.CatalogItemGroupId;
                    this.CatalogOptionId = customerPreferences.DataOut.CatalogOptionId;
                    this.Name = customerPreferences.DataOut.Name;
                    this.AvailableIn = customerPreferences.DataOut.AvailableIn;
                    this.IsMandatory = customerPreferences.DataOut.IsMandatory;
                    this.Status = customerPreferences.DataOut.Status;
                    this.Description = customerPreferences.DataOut.Description;
                    this.LastUpdate = customerPreferences.DataOut.LastUpdate;
                }
                else
                {
                    throw new InvalidOperationException("CustomerPreferences --> CustomerPreferences() --> GetById operation was not successful.");
                }
            }
        }

        /// <summary>
        /// Performs the same load on the caller's transaction, so commit and rollback stay with the
        /// caller. A failed lookup throws as well.
        /// </summary>
        public CustomerPreferences(Int64 CustomerPreferencesId, SqlTransaction SqlTrx)
        {
            var customerPreferences = _customerPreferencesController.CustomerPreferencesBusinessLogic.GetById(CustomerPreferencesId, SqlTrx);

            if (customerPreferences.Success)
            {
                this.Id = customerPreferences.DataOut.Id;
                this.CatalogItemGroupId = customerPreferences.DataOut.CatalogItemGroupId;
                this.CatalogOptionId = customerPreferences.DataOut.CatalogOptionId;
                this.Name = customerPreferences.DataOut.Name;
                this.AvailableIn = customerPreferences.DataOut.AvailableIn;
                this.IsMandatory = customerPreferences.DataOut.IsMandatory;
                this.Status = customerPreferences.DataOut.Status;
                this.Description = customerPreferences.DataOut.Description;
                this.LastUpdate = customerPreferences.DataOut.LastUpdate;
            }
            else
            {
                throw new InvalidOperationException("CustomerPreferences --> CustomerPreferences() --> GetById operation was not successful.");
            }
        } // CustomerPreferences

        /// <summary>
        /// Copies the nine persisted fields, including Id, so Save on the copy updates the same
        /// row. The m_values list is not copied.
        /// </summary>
        public CustomerPreferences(CustomerPreferences repos)
        {
            this.Id = repos.Id;
            this.CatalogItemGroupId = repos.CatalogItemGroupId;
            this.CatalogOptionId = repos.CatalogOptionId;
            this.Name = repos.Name;
            this.AvailableIn = repos.AvailableIn;
            this.IsMandatory = repos.IsMandatory;
            this.Status = repos.Status;
            this.Description = repos.Description;
            this.LastUpdate = repos.LastUpdate;
        } // CustomerPreferences
        #endregion

        #region Public Methods
        /// <summary>
        /// Changes only the in-memory fields. Id and LastUpdate keep their values, and nothing is
        /// written until Save is called.
        /// </summary>
        public void UpdateData(string Name, string Description, bool Status, long CatalgOptionId,long CatalogItemGroupId, bool IsMandatory, PREF_CUSTOMER_AVAILABLE_IN AvailableIn)
        {
            this.Name = Name;
            this.Description = Description;
            this.CatalogItemGroupId = CatalogItemGroupId;
            this.CatalogOptionId = CatalgOptionId;
            this.IsMandatory = IsMandatory;
            this.AvailableIn = AvailableIn;
            this.Status = Status;
        }

        /// <summary>
        /// Reports whether a mandatory preference has been left without a value. It loads the
        /// preference whose CatalogOptionId equals key, takes the text after the comma in a
        /// bracketed value, and returns "1" only when the preference is mandatory and that text is
        /// empty; otherwise it returns "0". Example: "[12, Blue]" loses its brackets, splits into
        /// "12" and " Blue", trims to "Blue" and yields "0". "[12, ]" trims to "" and yields "1"
        /// for a mandatory preference.
        /// </summary>
        public string SetMandatoryPreferences(long key, string value)
        {
            var CustomerPreferences = new CustomerPreferencesDto();
            string VP_CUST_PREF_VALUE = string.Empty;
            string TYPE_PREFERENCES_LOCAL = "0";
            using (DB_TRX trx = new DB_TRX())
            {
                var selectPreference = _customerPreferencesController.CustomerPreferencesBusinessLogic.GetByCatalogOptionId(key, trx.SqlTransaction);

                // A failed lookup throws rather than treating the preference as optional.
                if (!selectPreference.Success)
                {
                    throw new InvalidOperationException("CustomerPreferences --> SetMandatoryPreferences() --> GetByCatalogOptionId operation was not successful.");
                }

                CustomerPreferences = selectPreference.DataOut;
            }

            // A null or empty value skips parsing, so the extracted text stays empty and a
            // mandatory preference returns "1".
            if (!string.IsNullOrEmpty(value))
            {
                // Every "[" and "]" is removed, wherever it occurs. A non-empty value must contain
                // a comma, or index 1 throws IndexOutOfRangeException. Only the part between the
                // first and second comma is kept.
                VP_CUST_PREF_VALUE = value.ToString().Replace("[", string.Empty).Replace("]", string.Empty).Split(',')[1].Trim();
            }

            if (CustomerPreferences.IsMandatory && string.IsNullOrEmpty(VP_CUST_PREF_VALUE))
            {
                TYPE_PREFERENCES_LOCAL = "1";
            }

            return TYPE_PREFERENCES_LOCAL;
        }

        /// <summary>
        /// Commits only when the save on its transaction reports success, and then returns the
        /// result of Commit. A false result or an exception leaves the DB_TRX to be disposed
        /// without Commit.
        /// </summary>
        public virtual bool Save()
        {
            using (DB_TRX trx = new DB_TRX())
            {
                if (this.Save(trx.SqlTransaction))
                {
                    return trx.Commit();
                }
            }

            return false;
        }

        /// <summary>
        /// Leaves the commit to the caller; DB_Save picks insert or update from IsNew.
        /// </summary>
        public virtual bool Save(SqlTransaction SqlTrx)
        {
            return DB_Save(SqlTrx);
        }

        /// <summary>
        /// Copies the same nine fields as the copy constructor, including Id, so a clone saved as
        /// it is updates the original row. Call Reset on it first to make the next Save insert a
        /// new row.
        /// </summary>
        public CustomerPreferences Clone()
        {
            return new CustomerPreferences
            {
                Id = this.Id,
                CatalogItemGroupId = this.CatalogItemGroupId,
                CatalogOptionId = this.CatalogOptionId,
                Name = this.Name,
                AvailableIn = this.AvailableIn,
                IsMandatory = this.IsMandatory,
                Status = this.Status,
                Description = this.Description,
                LastUpdate = this.LastUpdate,
            };
        }

        /// <summary>
        /// Clears only Id; the other fields keep their values. A following Save therefore inserts
        /// them as a new row and stores the new identity in Id.
        /// </summary>
        public virtual void Reset()
        {
            this.Id = DEFAULT_ID_VALUE;
        }

        /// <summary>
        /// Removes the row whose CPC_ID equals Id, on the caller's transaction. The in-memory
        /// object, including Id, stays as it was.
        /// </summary>
        public virtual Boolean Delete(SqlTransaction SqlTrx)
        {
            return DB_Delete(SqlTrx);
        }
        #endregion

        #region Db Methods
        /// <summary>
        /// Insert in DB current CustomerPreferences
        /// </summary>
        /// <returns></returns>
        internal bool DB_Insert()
        {
            // Uses its own transaction and commits only when the insert succeeds; the result is
            // that of Commit.
            using (DB_TRX trx = new DB_TRX())
            {
                if (DB_Insert(trx.SqlTransaction))
                {
                    return trx.Commit();
                }
            }

            return false;
        }

        /// <summary>
        /// Insert in DB current CustomerPreferences
        /// </summary>
        /// <param name="SqlTrx"></param>
        /// <returns></returns>
        internal bool DB_Insert(SqlTransaction SqlTrx)
        {
            StringBuilder _sb;
            SqlParameter _param;

            try
            {
                _sb = new StringBuilder();

                _sb.AppendLine(" INSERT INTO    CUSTOMER_PREFERENCES_CATALOG  ");
                _sb.AppendLine("              ( CPC_CATALOG_ITEM_GROUP_ID     ");
                _sb.AppendLine("              , CPC_CATALOG_OPTION_ID         ");
                _sb.AppendLine("              , CPC_NAME                      ");
                _sb.AppendLine("              , CPC_AVAILABLE_IN              ");
                _sb.AppendLine("              , CPC_MANDATORY                 ");
                _sb.AppendLine("              , CPC_STATUS                    ");
                _sb.AppendLine("              , CPC_DESCRIPTION               ");
                _sb.AppendLine("              , CPC_LAST_UPDATE             ) ");

                _sb.AppendLine("      VALUES                                  ");
                _sb.AppendLine("              ( @pCatalogItemGroupId          ");
                _sb.AppendLine("              , @pCatalogOptionId             ");
                _sb.AppendLine("              , @pName                        ");
                _sb.AppendLine("              , @pAvailableIn                 ");
                _sb.AppendLine("              , @pMandatory                   ");
                _sb.AppendLine("              , @pStatus                      ");
                _sb.AppendLine("              , @pDescription                 ");
                _sb.AppendLine("              , @pLastUpdate                ) ");

                // The SET runs in the same batch as the INSERT. SCOPE_IDENTITY() therefore returns
                // the identity generated by this INSERT, and it comes back through the output
                // parameter added below.
                _sb.AppendLine(" SET     @pCustomerPreferencesId = SCOPE_IDENTITY()                       ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    // Booleans go to the database as 1 or 0, and AvailableIn goes as its Int32
                    // enum value.
                    _sql_cmd.Parameters.Add("@pCatalogItemGroupId", SqlDbType.BigInt).Value = CatalogItemGroupId;
                    _sql_cmd.Parameters.Add("@pCatalogOptionId", SqlDbType.BigInt).Value = CatalogOptionId;
                    _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;
                    _sql_cmd.Parameters.Add("@pDescription", SqlDbType.NVarChar).Value = Description;
                    _sql_cmd.Parameters.Add("@pAvailableIn", SqlDbType.Int).Value = (Int32)AvailableIn;
                    _sql_cmd.Parameters.Add("@pMandatory", SqlDbType.Int).Value = IsMandatory ? 1 : 0;
                    _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status ? 1 : 0;

                    // The object is stamped with WGDB.Now before binding, so it holds the same
                    // time written to the row. A value equal to WGDB.MinDate would be sent as
                    // NULL.
                    LastUpdate = WGDB.Now;
                    _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = (LastUpdate == WGDB.MinDate ? (Object)DBNull.Value : LastUpdate);

                    _param = new System.Data.SqlClient.SqlParameter("@pCustomerPreferencesId", System.Data.SqlDbType.BigInt);
                    _param.Direction = System.Data.ParameterDirection.Output;
                    _sql_cmd.Parameters.Add(_param);

                    // ExecuteNonQuery counts the single row of the INSERT, and only then is the
                    // output read into Id, which makes IsNew false. A row count other than 1 is
                    // logged and returns false with Id unchanged.
                    if (_sql_cmd.ExecuteNonQuery() == 1)
                    {
                        // If the output comes back as DBNull, the cast throws; the catch below
                        // logs it and turns it into false.
                        Id = (Int64)_param.Value;
                        return true;
                    }

                    Log.Error(String.Format("CustomerPreferences.DB_Insert -> CustomerPreferences: {0}", Name));
                }
            }
            catch (Exception ex)
            {
                // Any exception, including SQL errors, is logged with the Name and converted to
                // false, so callers see failures only through the return value.
                Log.Error(String.Format("CustomerPreferences.DB_Insert -> CustomerPreferences: {0}", Name));
                Log.Exception(ex);
            }

            return false;
        }

        /// <summary>
        /// Writes every column of the row whose CPC_ID equals Id. It returns true only when exactly
        /// one row changed, so an Id that is not in the table logs an error and returns false.
        /// </summary>
        internal bool DB_Update(SqlTransaction SqlTrx)
        {
            StringBuilder _sb;

            try
            {
                _sb = new StringBuilder();
                _sb.AppendLine(" UPDATE   CUSTOMER_PREFERENCES_CATALOG                      ");
                _sb.AppendLine("    SET   CPC_CATALOG_ITEM_GROUP_ID = @pCatalogItemGroupId  ");
                _sb.AppendLine("        , CPC_CATALOG_OPTION_ID     = @pCatalogOptionId     ");
                _sb.AppendLine("        , CPC_NAME                  = @pName                ");
                _sb.AppendLine("        , CPC_AVAILABLE_IN          = @pAvailableIn         ");
                _sb.AppendLine("        , CPC_MANDATORY             = @pMandatory           ");
                _sb.AppendLine("        , CPC_STATUS                = @pStatus              ");
                _sb.AppendLine("        , CPC_DESCRIPTION           = @pDescription         ");
                _sb.AppendLine("        , CPC_LAST_UPDATE           = @pLastUpdate          ");
                _sb.AppendLine("  WHERE   CPC_ID  = @pId                                    ");

                using (SqlCommand _sql_cmd = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_cmd.Parameters.Add("@pId", SqlDbType.BigInt).Value = Id;
                    _sql_cmd.Parameters.Add("@pCatalogItemGroupId", SqlDbType.BigInt).Value = CatalogItemGroupId;
                    _sql_cmd.Parameters.Add("@pCatalogOptionId", SqlDbType.BigInt).Value = CatalogOptionId;
                    _sql_cmd.Parameters.Add("@pName", SqlDbType.NVarChar).Value = Name;
                    _sql_cmd.Parameters.Add("@pDescription", SqlDbType.NVarChar).Value = Description;
                    _sql_cmd.Parameters.Add("@pAvailableIn", SqlDbType.Int).Value = (Int32)AvailableIn;
                    _sql_cmd.Parameters.Add("@pMandatory", SqlDbType.Int).Value = IsMandatory ? 1 : 0;
                    _sql_cmd.Parameters.Add("@pStatus", SqlDbType.Int).Value = Status ? 1 : 0;

                    // Unlike DB_Insert, this stamp comes from DateTime.Now and is always sent,
                    // never as NULL.
                    LastUpdate = DateTime.Now;
                    _sql_cmd.Parameters.Add("@pLastUpdate", SqlDbType.DateTime).Value = LastUpdate;

                    if (_sql_cmd.ExecuteNonQuery() == 1)
                    {
                        return true;
                    }

                    Log.Error(String.Format("CustomerPreferences.DB_Update -> CustomerPreferencesId: {0}", Id));
                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("CustomerPreferences.DB_Update -> CustomerPreferencesId: {0}", Id));
                Log.Exception(ex);
            }

            return false;
        }

        /// <summary>
        /// Returns true only when exactly one row was deleted. An Id that matches no row returns
        /// false without a log entry; only exceptions are logged.
        /// </summary>
        internal Boolean DB_Delete(SqlTransaction SqlTrx)
        {
            try
            {
                StringBuilder _sb;
                _sb = new StringBuilder();

                _sb.AppendLine(" DELETE                                 ");
                _sb.AppendLine("   FROM   CUSTOMER_PREFERENCES_CATALOG  ");
                _sb.AppendLine("  WHERE   CPC_ID = @pId                 ");

                using (SqlCommand _sql_command = new SqlCommand(_sb.ToString(), SqlTrx.Connection, SqlTrx))
                {
                    _sql_command.Parameters.Add("@pId", System.Data.SqlDbType.Int).Value = Id;

                    if (_sql_command.ExecuteNonQuery() == 1)
                    {
                        return true;
                    }
                }
            }
            catch (Exception _ex)
            {
                Log.Error(String.Format("CustomerPreferences.DB_Delete -> Id: {0}", Id));
                Log.Exception(_ex);
            }

            return false;
        }

        /// <summary>
        /// Looks up CAI_NAME for one catalog item inside its own DB_TRX, separate from any
        /// transaction the caller holds. It returns "" when no row matches, when the column is NULL
        /// (DBNull converts to ""), or when the query throws, in which case both ids are logged.
        /// </summary>
        public string GetCatalogItemName(Int64 CatalogId, Int64 ItemId)
        {
            var itemName = String.Empty;
            StringBuilder sbInsert;
            sbInsert = new StringBuilder();

            try
            {
                sbInsert.AppendLine(@"SELECT CAI_NAME FROM CATALOG_ITEMS WHERE CAI_CATALOG_ID = @pCatalogId AND CAI_CATALOG_ITEM_ID = @pCaiId"); 
                using (var trx = new DB_TRX())
                using (SqlCommand sqlCommand = new SqlCommand(sbInsert.ToString(), trx.SqlTransaction.Connection, trx.SqlTransaction))
                {
                    sqlCommand.Parameters.Add("@pCatalogId", System.Data.SqlDbType.Int).Value = CatalogId;
                    sqlCommand.Parameters.Add("@pCaiId", System.Data.SqlDbType.Int).Value = ItemId;

                    // Execute scalar returns the first column of the first row of the query
                    itemName = sqlCommand.ExecuteScalar()?.ToString();
                    // ExecuteScalar returns null when the query yields no row; this maps that case
                    // to "".
                    itemName = itemName == null ? "" : itemName;

                }
            }
            catch (Exception ex)
            {
                Log.Error(String.Format("CustomerPreferences.GetCatalogItemName -> CatalogId: {0} ItemId : {1}", CatalogId, ItemId));
                Log.Exception(ex);
            }

            return itemName;
        }

        /// <summary>
        /// Builds a fresh instance from the reader's current row. If mapping fails, the error is
        /// logged with column 0 and the partly filled object is still returned, so the caller gets
        /// no failure signal.
        /// </summary>
        private CustomerPreferences CustomerPreferencesMappFromSqlReader(SqlDataReader SqlReader)
        {
            CustomerPreferences _customerPreferences;

            _customerPreferences = new CustomerPreferences();
            if (!DB_CustomerPreferencesDataMapper(_customerPreferences, SqlReader))
            {
                Log.Error(String.Format("CustomerPreferences.CustomerPreferencesMappFromSqlReader -> Error on load CustomerPreferencesId: {0}", SqlReader.GetInt32(0)));
            }

            return _customerPreferences;
        }

        private Boolean DB_CustomerPreferencesDataMapper(SqlDataReader SqlReader)
        {
            return DB_CustomerPreferencesDataMapper(this, SqlReader);
        }


        /// <summary>
        /// Reads columns 0 to 8 by ordinal from the reader's current row, so the SELECT that feeds
        /// it must list them in the DB_CPC_* order. IsMandatory is read as a bit, while Status is
        /// read as an int in which any nonzero value means true. A NULL or mismatched column throws
        /// into the catch, and the fields set before it keep their new values on the target.
        /// </summary>
        private Boolean DB_CustomerPreferencesDataMapper(CustomerPreferences CustomerPreferences, SqlDataReader SqlReader)
        {
            try
            {
                CustomerPreferences.Id = SqlReader.GetInt64(0);
                CustomerPreferences.CatalogItemGroupId = SqlReader.GetInt64(1);
                CustomerPreferences.CatalogOptionId = SqlReader.GetInt64(2);
                CustomerPreferences.Name = SqlReader.GetString(3);
                CustomerPreferences.AvailableIn = (PREF_CUSTOMER_AVAILABLE_IN)SqlReader.GetInt32(4);
                CustomerPreferences.IsMandatory = SqlReader.GetBoolean(5);
                CustomerPreferences.Status = (SqlReader.GetInt32(6) == 0 ? false : true);
                CustomerPreferences.Description = SqlReader.GetString(7);
                CustomerPreferences.LastUpdate = SqlReader.GetDateTime(8);

                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Error on DB_CustomerPreferencesDataMapper");
                Log.Exception(ex);
            }

            CustomerPreferences = null;

            return false;
        }

        /// <summary>
        /// Performs the same mapping and logging as the overload without a transaction, except that
        /// the failing row's id is read with GetInt64.
        /// </summary>
        private CustomerPreferences CustomerPreferencesMappFromSqlReader(SqlDataReader SqlReader, SqlTransaction SqlTrx)
        {
            CustomerPreferences _customerPreferences;

            _customerPreferences = new CustomerPreferences();
            if (!DB_CustomerPreferencesDataMapper(_customerPreferences, SqlReader))
            {
                Log.Error(String.Format("CustomerPreferences.CustomerPreferencesMappFromSqlReader -> Error on load CustomerPreferencesId: {0}", SqlReader.GetInt64(0)));
            }

            return _customerPreferences;

        }

        /// <summary>
        /// Chooses insert or update from IsNew, that is, from Id == -1. Both run on the caller's
        /// transaction and report success as a bool.
        /// </summary>
        internal virtual bool DB_Save(SqlTransaction SqlTrx)
        {
            if (IsNew)
            {
                return DB_Insert(SqlTrx);
            }
            else
            {
                return DB_Update(SqlTrx);
            }
        }

        /// <summary>
        /// Calls DB_Insert directly, so it inserts even when Id is already set and then replaces Id
        /// with the new identity. An ArgumentException is turned into false.
        /// </summary>
        public Boolean InsertCustomerPreferences(SqlTransaction SqlTrans)
        {
            try
            {
                return DB_Insert(SqlTrans);
            }
            catch (ArgumentException)
            {
                return false;
            }

        }

        /// <summary>
        /// Calls DB_Update regardless of IsNew; with Id still at -1 it targets CPC_ID = -1. An
        /// ArgumentException is turned into false.
        /// </summary>
        public Boolean UpdateCustomerPreferences(SqlTransaction SqlTrans)
        {
            try
            {
                return DB_Update(SqlTrans);
            }
            catch (ArgumentException)
            {
                return false;
            }

        }

        #endregion

        /// <summary>
        /// Rewrites a bracketed "[id, name]" value so that its name comes from the catalog. The
        /// text before the first comma, with "[" removed, is parsed as a long, and a nonzero id is
        /// looked up with GetCatalogItemName. Example: "[12, Blue]" parses to 12 and, if item 12 of
        /// CatalogId is named "Red", returns "[12, Red]"; an id with no row gives "[12, ]". A value
        /// that does not parse, or that parses to 0, is returned unchanged. Value must not be null,
        /// since Split is called on it.
        /// </summary>
        public string UpdateNameItem(long CatalogId, string Value)
        {
            var name = Value;
            var valueParsed = 0L;

            if (long.TryParse(Value.Split(',')[0].Replace("[", "").Trim(), out valueParsed) && valueParsed != 0)
            {
                name = GetCatalogItemName(CatalogId, valueParsed);

                if (name != null)
                {
                    name = String.Format("[{0}, {1}]", valueParsed, name);
                }

            }

            return name;
        }
    }
}
