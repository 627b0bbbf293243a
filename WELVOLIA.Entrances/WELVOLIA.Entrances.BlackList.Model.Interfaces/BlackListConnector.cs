// Base of a blacklist source: asked in CallOrder whether any of a customer's documents is listed.
using System;
using System.Collections.Generic;
using WELVOLIA.Entrances.BlackList.Model.DTO;

namespace WELVOLIA.Entrances.BlackList.Model.Interfaces
{
  public abstract class BlackListConnector : IDisposable
  {
    public abstract Int32 CallOrder { get; }
    public abstract Int32 SourceType { get; }

    public abstract BlackListServiceResult AreAnyDocumentsBlackListed(IDictionary<Int32, String> Documents);
    public abstract void RefreshCache();
    public abstract void Dispose();
  } // BlackListConnector
}
