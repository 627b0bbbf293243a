// CatalogItemDto: one item of a catalog.
using System;
using System.Collections.Generic;
using System.Data;
using Bralavia.Constants.Legacy;
using Bralavia.Enums;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.CustomerPreferences.Dtos
{
  public class CatalogItemDto
  {
    public Int64 CatalogId { get; set; }
    public Int64 CatalogItemId { get; set; }
    public String Description { get; set; }
    public Boolean Enabled { get; set; }
    public String Name { get; set; }
  } // CatalogItemDto
}
