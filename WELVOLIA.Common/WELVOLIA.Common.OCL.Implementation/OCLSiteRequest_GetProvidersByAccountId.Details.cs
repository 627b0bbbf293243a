namespace WELVOLIA.Common.OCL.Implementation
{
  using System;
  using Bralavia.Logger;

  // OCLSiteRequest_GetProvidersByAccountId (details part): reads back the stored XML details, whose
  // only detail is the account the providers are asked for.
  public partial class OCLSiteRequest_GetProvidersByAccountId
  {
    /// <summary>
    /// Takes the account id from the stored XML; a detail without an account keeps the queue's.
    /// Any failure is logged and rethrown, as the other requests do.
    /// </summary>
    public override void DetailsDeserialize(String XmlContent)
    {
      OCLSiteRequest_GetProvidersByAccountId _get_providers;

      try
      {
        _get_providers = new OCLSiteRequest_GetProvidersByAccountId();

        _get_providers = (OCLSiteRequest_GetProvidersByAccountId)WELVOLIA.CommonA.Misc.DeserializeObject(XmlContent,
                                                                                                          _get_providers.GetType());

        if (_get_providers.RequestAccountId != 0)
        {
          this.RequestAccountId = _get_providers.RequestAccountId;
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        throw;
      }
    } // DetailsDeserialize
  } // OCLSiteRequest_GetProvidersByAccountId
}
