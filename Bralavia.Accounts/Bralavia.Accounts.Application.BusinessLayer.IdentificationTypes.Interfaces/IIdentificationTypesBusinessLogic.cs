// IIdentificationTypesBusinessLogic: the identification (document) types an account holder can show.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Constants.Legacy;

namespace Bralavia.Accounts.Application.BusinessLayer.IdentificationTypes.Interfaces
{
  /// <summary>
  /// Every method takes a transaction first, then the code or flags of the lookup.
  /// </summary>
  public interface IIdentificationTypesBusinessLogic
  {
    /// <summary>
    /// This overload and the next do the same lookup, one from the enum value and one from a raw
    /// Int32.
    /// </summary>
    String DocIdTypeString(SqlTransaction Trx, ACCOUNT_HOLDER_ID_TYPE IdType);
    String DocIdTypeString(SqlTransaction Trx, Int32 DocId);
    String DocIdTypeStringList(SqlTransaction Trx, String Id3Types, Boolean UniqueDocuments);
    String GetIdentificationName(SqlTransaction Trx, ACCOUNT_HOLDER_ID_TYPE IdType);
    /// <summary>
    /// Same pairing: the enum and Int64 forms of the name lookup.
    /// </summary>
    String GetIdentificationName(SqlTransaction Trx, Int64 IdType);
    Dictionary<Int32, String> GetIdentificationTypes(SqlTransaction Trx);
    /// <summary>
    /// The two flags choose which types the table leaves out.
    /// </summary>
    DataTable GetIdentificationTypes(SqlTransaction Trx, Boolean RemoveRFCCurp, Boolean RemoveSSN);
    Boolean IsIdentificationEnabled(SqlTransaction Trx, ACCOUNT_HOLDER_ID_TYPE IdType);
    Boolean ShowSSNFunctionalities(SqlTransaction Trx);
  } // IIdentificationTypesBusinessLogic
}
