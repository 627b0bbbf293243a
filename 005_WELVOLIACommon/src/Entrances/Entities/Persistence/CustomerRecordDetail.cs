/*
 * One detail entry under a customer record, linked by RecordId and optionally to a parent detail
 * through DetailParentId. Its Type gives the kind of detail. It carries text data, an image, a
 * document number, issuing country and state IDs, and issue and verification dates.
 */
using System;
using WELVOLIA.Common.Entrances.Enums;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class CustomerRecordDetail
  {
    public Int64 RecordDetailId { get; set; }

    public Int64 RecordId { get; set; }

    public Boolean Deleted { get; set; }

    public DateTime Created { get; set; }

    public DateTime? Expiration { get; set; }

    public ENUM_TYPE_DETAIL Type { get; set; }

    public String Data { get; set; }

    public Byte[] Image { get; set; }

    public String DocumentNumber { get; set; }

    public Int32? IssuedCountryId { get; set; }

    public Int32? IssuedStateId { get; set; }

    public DateTime? IssuedDate { get; set; }

    public DateTime? VerifiedDate { get; set; }

    public Int64? DetailParentId { get; set; }
  }
}
