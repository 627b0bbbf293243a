/*
 * Sets up the shared file generator for the invoice-reception file by supplying its display name,
 * its file name and an empty header.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.IFS.Abstract;
using WELVOLIA.Common.IFS.Entities;
using WELVOLIA.Common.IFS.Interfaces;

namespace WELVOLIA.Common.IFS.Generators
{
  public class IFSFileInvoicesGenerator : IFSFileGenerator
  {
    public IFSFileInvoicesGenerator(IIFSRepository ifsRepository)
      : base(ifsRepository)
    { }

    public override string TypeName
    {
      get { return "Recepción de Facturas"; }
    }

    public override string FileName
    {
      get { return "RecepciónFacturas"; }
    }

    public override String Header
    {
      get
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Returns the group result's own Invoices list, holding the TypeH, TypeI and TypeP lines that
    /// IFSGroupData adds.
    /// </summary>
    public override IList<IIFSDataResult> GetData(IFSGroupResult Data)
    {
      return Data.Invoices;
    }
  }
}
