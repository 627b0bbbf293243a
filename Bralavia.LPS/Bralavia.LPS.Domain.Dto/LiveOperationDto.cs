/*
 * Carries one LIVE_OPERATIONS row between LiveOperations and its callers: each member matches the
 * LO_ column of the same name, and OperationSeqid is set by the database when the row is added.
 */
using System;

namespace Bralavia.LPS.Domain.Dto
{
  // LiveOperationDto: a live operation of the local payment system.
  public class LiveOperationDto
  {
    public long OperationSeqid { get; set; }
    public long OperationId { get; set; }
    public DateTime DateTime { get; set; }
    public int VenueId { get; set; }
    public string OperationType { get; set; }
    public string OperationSubType { get; set; }
    public long ReferenceId1 { get; set; }
    public long ReferenceId2 { get; set; }
    public string TxtData1 { get; set; }
    public string TxtData2 { get; set; }
    public string XmlData1 { get; set; }
    public string XmlData2 { get; set; }
    public int UserId { get; set; }
    public int CashierTerminalId { get; set; }
    public long CashierSessionId { get; set; }
    public long VoucherId { get; set; }

    public override string ToString()
    {
      // Only the key and the identifying members appear, and the text and XML payloads are left
      // out, so the line stays short however large those payloads are.
      return String.Format("OperationSeqid={0}, OperationType={1}, OperationSubType={2}, ReferenceId1={3}, VoucherId={4}", OperationSeqid, OperationType, OperationSubType, ReferenceId1, VoucherId);
    } // ToString
  } // LiveOperationDto
}
