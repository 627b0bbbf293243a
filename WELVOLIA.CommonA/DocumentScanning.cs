/*
 * Carries the data of one scanned identity document: its type, number, image, optional dates and
 * optional country and state ids.
 */
using System;
using System.Data.SqlClient;

namespace WELVOLIA.CommonA
{
  public class DocumentScanning
  {
    public int DocumentTypeId { get; set; }
    public string DocumentNumber { get; set; }
    public Byte[] Image { get; set; }
    public DateTime? ExpirationDate { get; set; }
    public DateTime? VerifiedDate { get; set; }
    public DateTime? IssueDate { get; set; }
    public int? CountryId { get; set; }
    public int? StateId { get; set; }

  }//DocumentScanning
}
