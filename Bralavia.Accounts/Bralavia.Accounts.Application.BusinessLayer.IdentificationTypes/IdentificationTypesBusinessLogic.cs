// IdentificationTypesBusinessLogic: the work on the identification (document) types an account holder can show, through WGDB and DB_TRX.
using System;
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.IdentificationTypes.Interfaces;

namespace Bralavia.Accounts.Application.BusinessLayer.IdentificationTypes
{
  public class IdentificationTypesBusinessLogic : IIdentificationTypesBusinessLogic
  {
    private readonly ILogger m_logger;

    public IdentificationTypesBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // IdentificationTypesBusinessLogic
  } // IdentificationTypesBusinessLogic
}
