/*
 * A plain data holder that pairs a catalog's id with one entry's own id, name, description and
 * enabled flag.
 */
using System;

namespace Bralavia.Catalogs.Application.BusinessLayer.Catalogs.Dtos
{
  // One item of a catalog (CATALOG_ITEMS).
  public class CatalogItemDto
  {
    public Int32 CatalogId { get; set; }
    public Int32 CatalogItemId { get; set; }
    public String Name { get; set; }
    public String Description { get; set; }
    public Boolean Enabled { get; set; }
  } // CatalogItemDto
}
