/*
 * Collects what reception handles for one customer account: names, birth date, identity document,
 * gender, nationality, contact details, addresses, scanned documents, agreement acceptance, record
 * expiry, blacklist status, merge ids and referral. Contact, Addresses and ScannedDocuments create
 * an empty object on first read, so callers can add to them without checking for null. Every other
 * member is a plain auto-property with no logic, so the class only carries state between its
 * users.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.Junkets;

namespace WELVOLIA.Common.Entrances.Entities
{
  public class AccountsReception
  {
    #region Attributes

    private CustomerContact contact;
    private List<CustomerAddress> addresses;
    private List<CustomerScannedDocument> scannedDocuments;

    public JunketsBusinessLogic JunketsBusinessLogic { get; set; }

    public string FirstName { get; set; }
    public string SecondName { get; set; }
    public string SecondSurname { get; set; }
    public string FirstSurname { get; set; }
    public DateTime? BirthDate { get; set; }
    public CustomerContact Contact
    {
      get
      {
        // A null backing field, whether never assigned or cleared through the setter, is replaced
        // here, so reading Contact never yields null; Addresses and ScannedDocuments follow the
        // same pattern.
        if (contact == null)
        {
          contact = new CustomerContact();
        }
        return contact;
      }

      set { contact = value; }
    }
    public string Document { get; set; }
    public int Gender { get; set; }
    public long Nacionality { get; set; }
    public int Country { get; set; }
    public long AccountId { get; set; }
    public List<CustomerAddress> Addresses
    {
      get
      {
        if (addresses == null)
        {
          addresses = new List<CustomerAddress>();
        }
        return addresses;
      }
      set
      {
        addresses = value;
      }
    }
    public List<CustomerScannedDocument> ScannedDocuments
    {
      get
      {
        if (scannedDocuments == null)
        {
          scannedDocuments = new List<CustomerScannedDocument>();
        }

        return scannedDocuments;
      }

      set
      {
        scannedDocuments = value;
      }
    }
    public int DocumentType { get; set; }
    public string Comments { get; set; }
    public bool AceptedAgreement { get; set; }
    /// <summary>
    /// This property is not nullable, so it reads DateTime.MinValue until it is assigned, even
    /// while AceptedAgreement is false.
    /// </summary>
    public DateTime AceptedAgreementDate { get; set; }
    public DateTime? RecordExpiration { get; set; }
    public int FiscalAddress { get; set; }
    public int MailingAddress { get; set; }
    public int BadAddress1 { get; set; }
    public int BadAddress2 { get; set; }
    public int NoMail1 { get; set; }
    public int NoMail2 { get; set; }

    #endregion

    public DateTime? CreationDate { get; set; }
    public Bralavia.Constants.Legacy.BlackListResult InBlackList { get; set; }
    public Boolean OpAcknowledgedBlackList { get; set; }
    public Dictionary<int, String> DocumentTypes { get; set; }
    public Dictionary<long, string> CustomerPreference { get; set; }

    public bool Deleted { get; set; }
    public long MergeCustomer1 { get; set; }
    public long MergeCustomer2 { get; set; }
    public long HiddenDataAccountId { get; set; }
    public long ReferredById { get; set; }
    public string ReferredByName { get; set; }
  }
}
