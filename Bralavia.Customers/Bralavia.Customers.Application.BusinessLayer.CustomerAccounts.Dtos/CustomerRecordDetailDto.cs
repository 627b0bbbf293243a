// CustomerRecordDetailDto: the detail of a customer record.
using System;
using Bralavia.Constants.Legacy;

namespace Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos
{
  /// <summary>
  /// As GetActiveRecordDetails fills it, Data is CURD_DATA as stored and DocumentNumber is
  /// decrypted. A NULL CURD_CREATED reads as DateTime.MinValue.
  /// </summary>
  public class CustomerRecordDetailDto
  {
    public DateTime Created { get; set; }
    public String Data { get; set; }
    public Boolean Deleted { get; set; }
    public String DocumentNumber { get; set; }
    public DateTime? Expiration { get; set; }
    public Byte[] Image { get; set; }
    public Int32? IssuedCountryId { get; set; }
    public DateTime? IssuedDate { get; set; }
    public Int32? IssuedStateId { get; set; }
    public Byte[] Pdf { get; set; }
    public ENUM_TYPE_DETAIL Type { get; set; }
    public DateTime? VerifiedDate { get; set; }
  } // CustomerRecordDetailDto
}
