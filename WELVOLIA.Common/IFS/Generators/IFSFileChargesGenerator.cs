/*
 * Sets up the shared file generator for the charge-reception file by supplying its display name,
 * its file name and an empty header.
 */
using System;
using System.Collections.Generic;
using WELVOLIA.Common.IFS.Abstract;
using WELVOLIA.Common.IFS.Entities;
using WELVOLIA.Common.IFS.Interfaces;

namespace WELVOLIA.Common.IFS.Generators
{
  public class IFSFileChargesGenerator : IFSFileGenerator
  {
    public IFSFileChargesGenerator(IIFSRepository ifsRepository)
      : base(ifsRepository)
    { }

    public override string TypeName
    {
      get { return "Recepción de Cobros"; }
    }

    public override string FileName
    {
      get { return "RecepciónCobros"; }
    }

    public override String Header
    {
      get
      {
        return string.Empty;
      }
    }

    /// <summary>
    /// Returns the group result's own Charges list, so the generator writes the debit and credit
    /// lines that IFSGroupData added.
    /// </summary>
    public override IList<IIFSDataResult> GetData(IFSGroupResult Data)
    {
      return Data.Charges;
    }
  }
}
