/*
 * Declares the account-operation calls that run inside a transaction the caller owns.
 * InsertOperation, GetNumeroReciboForFolioFromOperation and GetOperationCode answer with a
 * ResponseDto whose Success tells whether DataOut can be used, while the balance setters answer
 * with a plain Boolean. InsertOperation takes an IDbTransaction and the rest take a
 * SqlTransaction; GetOperationTypeForFolio takes none.
 */
using System;
using System.Data;
using System.Data.SqlClient;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Operations.Application.BusinessLayer.Operations.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Operations.Application.BusinessLayer.Operations.Interfaces
{
  // The account operations: insert, balance, code, and the parts of a folio.
  public interface IOperationsBusinessLogic
  {
    ResponseDto<Int64> InsertOperation(InsertOperationRequestDto Request, IDbTransaction Trx);
    Boolean SetOperationBalance(Int64 OperationId, WELVOLIA.Common.MultiPromos.AccountBalance Balance, SqlTransaction Trx);
    Boolean SetOperationBalanceTito(Int64 OperationId, WELVOLIA.Common.MultiPromos.AccountBalance Balance, SqlTransaction Trx);
    String GetOperationTypeForFolio(OperationCode OpCode);
    ResponseDto<Int64> GetNumeroReciboForFolioFromOperation(Int64 OperationId, SqlTransaction Trx);
    ResponseDto<OperationCode> GetOperationCode(Int64 OperationId, SqlTransaction Trx);
  } // IOperationsBusinessLogic
}
