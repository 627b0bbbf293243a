/*
 * Holds the outcome of a blacklist check on an account: a set of matched customer records plus
 * processing and error flags, from which one status value is derived. Each matched record carries
 * a name, a document type and number, an inclusion date, a source, a reason, and string arrays of
 * messages, lists, reasons and list ids.
 */
namespace WELVOLIA.Common.Entrances
{
  using System;
  using Bralavia.Constants.Legacy;
  using WELVOLIA.Common.Entrances.Enums;

  public class BlackListResultInfo
  {
    #region Constructors

    public BlackListResultInfo()
    {
      // Starts as an empty array so that Result and CustomerCount can read Length without a null
      // check; if CustomerResults is later set to null, both of them throw.
      this.CustomerResults = new BlackListResultCustomer[0];
    }

    #endregion

    #region Properties

    /// <summary>
    /// Processing takes precedence over Error, and both take precedence over the match count. For
    /// example, with both flags false, two matched customers give MoreThanOneCustomer, one gives
    /// ResultFailed and none gives ResultNotFound.
    /// </summary>
    public BlackListResult Result
    {
      get         
      {
        if (Processing)
        {
          return BlackListResult.Processing;
        }

        if (Error)
        {
          return BlackListResult.ProcessError;
        }

        switch (CustomerResults.Length)
        {
          case 0:

            return BlackListResult.ResultNotFound;

          case 1:

            return BlackListResult.ResultFailed;

          default:

            return BlackListResult.MoreThanOneCustomer;
        }
      }
    }

    public Int32 CustomerCount
    {
      get { return this.CustomerResults.Length; }
    }

    public BlackListResultCustomer[] CustomerResults { get; set; }

    public Int64 AccountId { get; set; }

    public Boolean Processing { get; set; }

    public Boolean Error { get; set; }

    #endregion
  }

  public class BlackListResultCustomer
  {
    #region Properties

    public String CustomerFullName { get; set; }

    public ACCOUNT_HOLDER_ID_TYPE CustomerDocType { get; set; }

    public String CustumerDocNmbr { get; set; }

    public DateTime? InclusionDate { get; set; }

    public ENUM_BLACKLIST_SOURCE Source { get; set; }

    public ENUM_BLACKLIST_REASON ReasonType { get; set; }

    public String ReasonDescription { get; set; }

    public Boolean NotPermitedToEnter { get; set; }

    public String[] Messages { get; set; }

    public String[] Lists { get; set; }

    public String[] ReasonTypes { get; set; }

    public String[] ReasonDescriptions { get; set; }

    public String[] ListIds { get; set; }
    #endregion 
  }

  public class ExpiredDocumentsResultInfo
  {
    public ExpiredDocumentsResult Result { get; set; }
  }
}
