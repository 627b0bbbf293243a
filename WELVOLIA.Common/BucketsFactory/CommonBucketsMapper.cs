/*
 * Copies cashier session data field by field in both directions between CashierSessionInfo and
 * CashierSessionInfoDto, and projects terminal info into the buckets TerminalInfoDto. Every Map
 * returns null for null input, so an unset session passes through without an exception. Each
 * session Map copies the same fifteen fields. A field added to either session type has to be added
 * to both methods, or it is dropped on the round trip the factories make.
 */
using System.Data.SqlClient;
using Bralavia.Drawings.Application.BusinessLayer.Dtos;
using Bralavia.Drawings.Application.BusinessLayer.Models;
using Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos;

namespace WELVOLIA.Common.BucketsFactory
{
  public static class CommonBucketsMapper
  {
    /// <summary>
    /// Used by the movement callbacks to turn the request's DTO back into a session for the
    /// movement tables.
    /// </summary>
    public static CashierSessionInfo Map(CashierSessionInfoDto item)
    {
      if (item == null)
      {
        return null;
      }

      CashierSessionInfo _cashier_session = new CashierSessionInfo()
      {
        AuthorizedByUserId = item.AuthorizedByUserId,
        AuthorizedByUserName = item.AuthorizedByUserName,
        BanckId = item.BanckId,
        CashierSessionId = item.CashierSessionId,
        GamingDay = item.GamingDay,
        IsMobileBank = item.IsMobileBank,
        IsSessionFromApi = item.IsSessionFromApi,
        PermissionsMode = item.PermissionsMode,
        RelatedDeviceDraw = item.RelatedDeviceDraw,
        TerminalId = item.TerminalId,
        TerminalName = item.TerminalName,
        UserId = item.UserId,
        UserName = item.UserName,
        UserType = item.UserType,
        VenueId = item.VenueId
      };

      return _cashier_session;
    }

    /// <summary>
    /// Used by the factories to put the system session into the request DTOs.
    /// </summary>
    public static CashierSessionInfoDto Map(CashierSessionInfo item)
    {
      if (item == null)
      {
        return null;
      }

      CashierSessionInfoDto _cashier_session = new CashierSessionInfoDto()
      {
        AuthorizedByUserId = item.AuthorizedByUserId,
        AuthorizedByUserName = item.AuthorizedByUserName,
        BanckId = item.BanckId,
        CashierSessionId = item.CashierSessionId,
        GamingDay = item.GamingDay,
        IsMobileBank = item.IsMobileBank,
        IsSessionFromApi = item.IsSessionFromApi,
        PermissionsMode = item.PermissionsMode,
        RelatedDeviceDraw = item.RelatedDeviceDraw,
        TerminalId = item.TerminalId,
        TerminalName = item.TerminalName,
        UserId = item.UserId,
        UserName = item.UserName,
        UserType = item.UserType,
        VenueId = item.VenueId
      };

      return _cashier_session;
    }

    /// <summary>
    /// Copies only the currency code, the points multiplier and the terminal id; all other terminal
    /// data is not carried over.
    /// </summary>
    public static Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos.TerminalInfoDto Map(Terminal.TerminalInfo item)
    {
      if (item == null)
      {
        return null;
      }

      var terminalDto = new Bralavia.Buckets.Application.BusinessLayer.Buckets.Dtos.TerminalInfoDto()
      {
        CurrencyCode = item.CurrencyCode,
        PvPointsMultiplier = item.PvPointsMultiplier,
        TerminalId = item.TerminalId
      };

      return terminalDto;
    }
  }
}
