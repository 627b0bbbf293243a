/*
 * Carries one cashier session as plain settable properties with no checks, so each field holds its
 * type's default (0, null, false, DateTime.MinValue) until it is set. InsertOperationRequestDto
 * holds it twice, and OperationsBusinessLogic.InsertOperation reads only its UserId, taking it as
 * the user of an operation whose own UserId is 0.
 */
using System;
using Bralavia.Enums;

namespace Bralavia.Operations.Application.BusinessLayer.CashierSession.Dtos
{
  // The cashier session an operation is made in, as the operations layer carries it.
  public class CashierSessionInfoDto
  {
    public Int64 CashierSessionId { get; set; }
    public Int32 TerminalId { get; set; }
    public String TerminalName { get; set; }
    public Int32 UserId { get; set; }
    public String UserName { get; set; }
    public GU_USER_TYPE UserType { get; set; }
    public Int32 AuthorizedByUserId { get; set; }
    public String AuthorizedByUserName { get; set; }
    public Boolean IsMobileBank { get; set; }
    public Boolean IsSessionFromApi { get; set; }
    public DateTime GamingDay { get; set; }
    public Int32 RelatedDeviceDraw { get; set; }
    public Int32 PermissionsMode { get; set; }
    public Int32 VenueId { get; set; }
    public Int32 BanckId { get; set; }
  } // CashierSessionInfoDto
}
