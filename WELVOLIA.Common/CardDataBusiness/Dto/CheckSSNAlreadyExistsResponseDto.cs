/*
 * Result of checking whether an SSN is already in use, and which account holds it.
 */
using System;
using Bralavia.Domain.Services.Application.BusinessLayer.Dtos;

namespace WELVOLIA.Common.CardDataBusiness.Dto
{
  public class CheckSSNAlreadyExistsResponseDto
  {
    public Boolean Success { get; set; }

    public Boolean Exists { get; set; }

    public Int64 ExistingAccountId { get; set; }
  }
}
