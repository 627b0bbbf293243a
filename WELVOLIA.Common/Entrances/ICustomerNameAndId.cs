/*
 * Contract exposing a customer's identity data: four name parts, a document with its type, an
 * optional account and birth date, and extra ID documents keyed by an integer. It also carries the
 * cashier, terminal and acknowledgement fields used for black-list checks.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.Entities.General;

namespace WELVOLIA.Common.Entrances
{
  public interface ICustomerNameAndId
  {
    /// <summary>
    /// Nullable, so a customer can be described without any account id.
    /// </summary>
    Int64? AccountId { get; set; }
    String HolderName1 { get; }
    String HolderName2 { get; }
    String HolderName3 { get; }
    String HolderName4 { get; }
    String HolderDocument { get; }
    DocumentType HolderDocumentType { get; }
    DateTime? HolderBirthDate { get; set; }
    Dictionary<Int32, String> IDDocuments { get; set; }
    String BlackListCashierId { get; set; }
    String BlackListTerminalId { get; set; }
    Int32 AcknowledgedBlackList { get; set; }
  }
}
