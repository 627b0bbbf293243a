// IdentificationTypesBusinessLogic: the identification (document) types an account holder can show,
// through WELVOLIA.Common.IdentificationTypes (IDENTIFICATION_TYPES and its general
// parameters).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Accounts.Application.BusinessLayer.IdentificationTypes.Interfaces;
using Bralavia.Constants.Legacy;
using Bralavia.Logger;

namespace Bralavia.Accounts.Application.BusinessLayer.IdentificationTypes
{
  /// <summary>
  /// Every method passes its arguments, except Trx, straight to the static
  /// WELVOLIA.Common.IdentificationTypes method of the same name. Trx is accepted by each method
  /// but passed to none.
  /// </summary>
  public class IdentificationTypesBusinessLogic : IIdentificationTypesBusinessLogic
  {
    /// <summary>
    /// Stored by the constructor; no method uses it.
    /// </summary>
    private readonly ILogger m_logger;

    public IdentificationTypesBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // IdentificationTypesBusinessLogic

    /// <summary>
    /// The enum value is passed as given; the text comes from the static method.
    /// </summary>
    public String DocIdTypeString(SqlTransaction Trx, ACCOUNT_HOLDER_ID_TYPE IdType)
    {
      return WELVOLIA.Common.IdentificationTypes.DocIdTypeString(IdType);
    } // DocIdTypeString

    /// <summary>
    /// The raw Int32 form of the same lookup.
    /// </summary>
    public String DocIdTypeString(SqlTransaction Trx, Int32 DocId)
    {
      return WELVOLIA.Common.IdentificationTypes.DocIdTypeString(DocId);
    } // DocIdTypeString

    /// <summary>
    /// Id3Types and UniqueDocuments are passed unchanged; any parsing of the string happens in the
    /// static method.
    /// </summary>
    public String DocIdTypeStringList(SqlTransaction Trx, String Id3Types, Boolean UniqueDocuments)
    {
      return WELVOLIA.Common.IdentificationTypes.DocIdTypeStringList(Id3Types, UniqueDocuments);
    } // DocIdTypeStringList

    public String GetIdentificationName(SqlTransaction Trx, ACCOUNT_HOLDER_ID_TYPE IdType)
    {
      return WELVOLIA.Common.IdentificationTypes.GetIdentificationName(IdType);
    } // GetIdentificationName

    public String GetIdentificationName(SqlTransaction Trx, Int64 IdType)
    {
      return WELVOLIA.Common.IdentificationTypes.GetIdentificationName(IdType);
    } // GetIdentificationName

    /// <summary>
    /// The dictionary form, with no filtering arguments.
    /// </summary>
    public Dictionary<Int32, String> GetIdentificationTypes(SqlTransaction Trx)
    {
      return WELVOLIA.Common.IdentificationTypes.GetIdentificationTypes();
    } // GetIdentificationTypes

    /// <summary>
    /// The DataTable form; the two flags are passed through as they are.
    /// </summary>
    public DataTable GetIdentificationTypes(SqlTransaction Trx, Boolean RemoveRFCCurp, Boolean RemoveSSN)
    {
      return WELVOLIA.Common.IdentificationTypes.GetIdentificationTypes(RemoveRFCCurp, RemoveSSN);
    } // GetIdentificationTypes

    public Boolean IsIdentificationEnabled(SqlTransaction Trx, ACCOUNT_HOLDER_ID_TYPE IdType)
    {
      return WELVOLIA.Common.IdentificationTypes.IsIdentificationEnabled(IdType);
    } // IsIdentificationEnabled

    /// <summary>
    /// No argument reaches the static call, so the answer does not depend on Trx.
    /// </summary>
    public Boolean ShowSSNFunctionalities(SqlTransaction Trx)
    {
      return WELVOLIA.Common.IdentificationTypes.ShowSSNFunctionalities();
    } // ShowSSNFunctionalities
  } // IdentificationTypesBusinessLogic
}
