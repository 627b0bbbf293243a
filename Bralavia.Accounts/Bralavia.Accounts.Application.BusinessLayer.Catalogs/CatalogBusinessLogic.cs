// CatalogBusinessLogic: the work on the catalogs (lists of items) the holder data and preferences choose from, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.Catalogs.Interfaces;

namespace Bralavia.Accounts.Application.BusinessLayer.Catalogs
{
  public class CatalogBusinessLogic : ICatalogBusinessLogic
  {
    private readonly ILogger m_logger;

    public CatalogBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CatalogBusinessLogic
  } // CatalogBusinessLogic
}
