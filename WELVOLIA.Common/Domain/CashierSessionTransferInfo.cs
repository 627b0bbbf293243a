/*
 * Record of a transfer between two cashier sessions with its operations, amount and denomination
 * detail. Clone uses MemberwiseClone, a shallow copy: the clone shares the same DenominationDetail
 * list and m_data list, so adding to either list is seen through both objects, while value fields
 * are copied.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.Domain.DTO;

namespace WELVOLIA.Common.Domain
{
  public class CashierSessionTransferInfo : BaseEntity, ICloneable
  {
    public Int64 SessionSourceId { get; set; }
    public Int64 SessionTargetId { get; set; }
    public CashierSessionTransferStatus Status { get; set; }
    public Int64 OperationSourceId { get; set; }
    public Int64? OperationTargetId { get; set; }
    public Int64 OperationIdForUndo { get; set; }
    public DateTime DateTime { get; set; }
    public Decimal Amount { get; set; }
    public String DenominationDetailXML { get; set; }
    public List<CurrencyDenomination> DenominationDetail { get; set; }

    /// <summary>
    /// Clones the current object
    /// </summary>
    /// <returns>CashierSessionTransferInfo </returns>
    public Object Clone()
    {
      return MemberwiseClone();
    }

  }
}
