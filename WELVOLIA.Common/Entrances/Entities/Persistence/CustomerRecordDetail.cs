/*
 * One detail entry under a customer record, linked by RecordId and typed by ENUM_TYPE_DETAIL.
 * Besides the text Data, it can hold image and PDF bytes and document issue and verification data.
 * DetailParentId can point to another detail.
 */
using System;

namespace WELVOLIA.Common.Entrances.Entities.Persistence
{
  public class CustomerRecordDetail
  {
    public Int64 RecordDetailId { get; set; }
    public Int64 RecordId { get; set; }
    public Boolean Deleted { get; set; }
    public DateTime Created { get; set; }
    public DateTime? Expiration { get; set; }
    public Bralavia.Constants.Legacy.ENUM_TYPE_DETAIL Type { get; set; }
    public String Data { get; set; }
    public byte[] Image { get; set; }
    public byte[] Pdf { get; set; }
    public String DocumentNumber { get; set; }
    public Int32? IssuedCountryId { get; set; }
    public Int32? IssuedStateId { get; set; }
    public DateTime? IssuedDate { get; set; }
    public DateTime? VerifiedDate { get; set; }
    public Int64? DetailParentId { get; set; }
  }
}
