/*
 * Holds the invoice and charge lines filled by IFSGroupData; both lists start empty so lines can
 * be added at once.
 */
using System.Collections.Generic;
using WELVOLIA.Common.IFS.Interfaces;

namespace WELVOLIA.Common.IFS.Entities
{
  public class IFSGroupResult
  {
    public IFSGroupResult()
    {
      this.Invoices = new List<IIFSDataResult>();
      this.Charges = new List<IIFSDataResult>();
    }
    public IList<IIFSDataResult> Invoices { get; set; }
    public IList<IIFSDataResult> Charges { get; set; }
  }
}
