using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.LPS.Domain.Dto;

namespace Bralavia.LPS.Domain
{
  // LiveOperations: the live operations of the local payment system. The first commit names only the
  // columns its callers filter on (lo_operation_id, lo_operation_type, lo_operation_subtype, lo_reference_id1,
  // lo_voucher_id), never the table that holds them, so nothing can be read or written: every member throws
  // NotSupportedException, which the callers (WELVOLIA.Common.LiveOperation) log and turn into their failure
  // value (false, null or 0).
  public class LiveOperations
  {
    public bool Add(LiveOperationDto LiveOperation, IDbTransaction DbTransaction)
    {
      throw TableUnknown("Add");
    } // Add

    public bool Update(LiveOperationDto LiveOperation, IDbTransaction DbTransaction)
    {
      throw TableUnknown("Update");
    } // Update

    public List<LiveOperationDto> GetByCondition(string Condition, IDbTransaction DbTransaction)
    {
      throw TableUnknown("GetByCondition");
    } // GetByCondition

    public long GetNextOperationId(IDbTransaction DbTransaction)
    {
      throw TableUnknown("GetNextOperationId");
    } // GetNextOperationId

    public long GetInsertedHandpayOperationId(long HandpayId, OperationSubType OperationSubType, IDbTransaction DbTransaction)
    {
      throw TableUnknown("GetInsertedHandpayOperationId");
    } // GetInsertedHandpayOperationId

    public long GetInsertedTicketOperationId(long ValidationNumber, OperationSubType OperationSubType, IDbTransaction DbTransaction)
    {
      throw TableUnknown("GetInsertedTicketOperationId");
    } // GetInsertedTicketOperationId

    private static NotSupportedException TableUnknown(string Member)
    {
      return new NotSupportedException("LiveOperations." + Member + ": no table of the live operations is known to the first commit's SQL.");
    } // TableUnknown
  } // LiveOperations
}
