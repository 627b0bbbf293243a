using System;

namespace Bralavia.Catalogs.Application.BusinessLayer.Catalogs.Dtos
{
  // One row of the checked-list view of all catalogs: its group, code and name.
  public class CatalogItemListDto
  {
    public String GroupName { get; set; }
    public Int32 Code { get; set; }
    public String Name { get; set; }
  } // CatalogItemListDto
}
