// AccountsReceptionDto: an account as the reception sees it.
using System;
using Bralavia.Customers.Application.BusinessLayer.CustomerAccounts.Dtos;
using System.Collections.Generic;
using Bralavia.Constants.Legacy;

namespace Bralavia.Customers.Application.BusinessLayer.Customers.Dtos
{
  public class AccountsReceptionDto
  {
    public Int64 AccountId { get; set; }
    /// <summary>
    /// When true, BuildRecordDetails stores an agreement detail. A DateTime.MinValue
    /// AceptedAgreementDate is then saved as the current time.
    /// </summary>
    public Boolean AceptedAgreement { get; set; }
    public DateTime AceptedAgreementDate { get; set; }
    public List<CustomerAddressDto> Addresses { get; set; }
    /// <summary>
    /// DateTime.MinValue means no birth date; no detail is stored for it.
    /// </summary>
    public DateTime BirthDate { get; set; }
    public String Comments { get; set; }
    public CustomerContactDto Contact { get; set; }
    public Int32 Country { get; set; }
    public DateTime CreationDate { get; set; }
    public Dictionary<Int64, String> CustomerPreference { get; set; }
    public Boolean Deleted { get; set; }
    public String Document { get; set; }
    public Int32 DocumentType { get; set; }
    /// <summary>
    /// Other document types, keyed by type. Each is stored as detail 6000 + key, so keys must be 0
    /// to 999 for GetCustomerData to read them back.
    /// </summary>
    public Dictionary<Int32, String> DocumentTypes { get; set; }
    public String FirstName { get; set; }
    public String FirstSurname { get; set; }
    public Int32 Gender { get; set; }
    public Int64 HiddenDataAccountId { get; set; }
    public BlackListResult InBlackList { get; set; }
    public Int64 MergeCustomer1 { get; set; }
    public Int64 MergeCustomer2 { get; set; }
    public Int64 Nacionality { get; set; }
    public Boolean OpAcknowledgedBlackList { get; set; }
    /// <summary>
    /// Null means SaveCustomer computes the expiration from ScannedDocuments and the configured
    /// days.
    /// </summary>
    public DateTime? RecordExpiration { get; set; }
    public List<CustomerScannedDocumentDto> ScannedDocuments { get; set; }
    public String SecondName { get; set; }
    public String SecondSurname { get; set; }
  } // AccountsReceptionDto
}
