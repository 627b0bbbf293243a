/*
 * Builds the cashier split from general params, one lookup per field. Company A's four amount
 * percentages default to 100 and those of company B and the split concept to 0, so with nothing
 * configured every amount goes to A. After all reads, B's percentages are zeroed when B is off,
 * and the filled DTO is returned inside a ResponseDto. A failing lookup is logged and reported as
 * Success false with its message, and no partial split is returned.
 */
using System;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using Bralavia.Taxes.Application.BusinessLayer.Split.Dtos;
using WELVOLIA.Common;

namespace Bralavia.Taxes.Application.BusinessLayer.Split
{
  // Reads the split of the cashier amounts from the general params of group "Cashier":
  // "Split.A.*" (company A), "Split.B.*" (company B, used when "Split.B.Enabled") and "Split.Concept.*".
  public class SplitBusinessLogic
  {
    /// <summary>
    /// Every lookup, for the split and the voucher texts alike, uses this one group.
    /// </summary>
    private const String GP_GROUP = "Cashier";

    private readonly ILogger m_logger;

    public SplitBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // SplitBusinessLogic

    public ResponseDto<TypeSplitsDto> ReadSplitParameters()
    {
      ResponseDto<TypeSplitsDto> _response;
      TypeSplitsDto _splits;

      _response = new ResponseDto<TypeSplitsDto>();

      try
      {
        _splits = new TypeSplitsDto();
        _splits.EnabledB = GeneralParam.GetBoolean(GP_GROUP, "Split.B.Enabled", false);
        _splits.CompanyA = ReadSplitElement("Split.A", 100);
        // B's params are read whether or not it is enabled; when it is disabled, only its four
        // percentages are cleared below, so its names, tax and texts keep their configured values.
        _splits.CompanyB = ReadSplitElement("Split.B", 0);
        _splits.SplitConcept = ReadSplitElement("Split.Concept", 0);
        _splits.PrizeCoupon = GeneralParam.GetBoolean(GP_GROUP, "PrizeCoupon", false);
        _splits.PrizeCouponText = GeneralParam.GetString(GP_GROUP, "PrizeCoupon.Text", String.Empty);
        _splits.HidePromo = GeneralParam.GetBoolean(GP_GROUP, "Promo.Hide", false);
        _splits.TextPromo = GeneralParam.GetString(GP_GROUP, "Promo.Text", String.Empty);
        _splits.PromoAndCoupon = GeneralParam.GetBoolean(GP_GROUP, "PromoAndCoupon", false);
        _splits.TextPromoAndCoupon = GeneralParam.GetString(GP_GROUP, "PromoAndCoupon.Text", String.Empty);

        // Without company B every amount stays in company A.
        if (!_splits.EnabledB)
        {
          // For example, Split.B.CashInPct set to 30 with Split.B.Enabled off gives B 0. A is not
          // raised to make up the difference: it keeps whatever was read, which is 100 only if
          // unset.
          _splits.CompanyB.CashinPct = 0;
          _splits.CompanyB.ChipsSalePct = 0;
          _splits.CompanyB.CancellationPct = 0;
          _splits.CompanyB.DevolutionPct = 0;
        }

        _response.DataOut = _splits;
        _response.Success = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        // Success is set to false explicitly, so the failure is reported whatever ResponseDto's
        // default is.
        _response.Success = false;
        _response.Message = _ex.Message;
      }

      return _response;
    } // ReadSplitParameters

    /// <summary>
    /// Each key is the prefix plus a fixed suffix, for example "Split.B" + ".Tax.Pct" gives
    /// "Split.B.Tax.Pct".
    /// </summary>
    private static TypeSplitElementDto ReadSplitElement(String Prefix, Decimal DefaultPct)
    {
      TypeSplitElementDto _element;

      _element = new TypeSplitElementDto();
      _element.CompanyName = GeneralParam.GetString(GP_GROUP, Prefix + ".CompanyName", String.Empty);
      _element.Name = GeneralParam.GetString(GP_GROUP, Prefix + ".Name", String.Empty);
      // DefaultPct covers only these four amount percentages; TaxPct falls back to 0 for every
      // prefix. The key is spelled CashInPct while the property is CashinPct, and the params must
      // use the key's spelling.
      _element.CashinPct = GeneralParam.GetDecimal(GP_GROUP, Prefix + ".CashInPct", DefaultPct);
      _element.ChipsSalePct = GeneralParam.GetDecimal(GP_GROUP, Prefix + ".ChipsSalePct", DefaultPct);
      _element.CancellationPct = GeneralParam.GetDecimal(GP_GROUP, Prefix + ".CancellationPct", DefaultPct);
      _element.DevolutionPct = GeneralParam.GetDecimal(GP_GROUP, Prefix + ".DevolutionPct", DefaultPct);
      _element.TaxName = GeneralParam.GetString(GP_GROUP, Prefix + ".Tax.Name", String.Empty);
      _element.TaxPct = GeneralParam.GetDecimal(GP_GROUP, Prefix + ".Tax.Pct", 0);
      _element.Header = GeneralParam.GetString(GP_GROUP, Prefix + ".Header", String.Empty);
      _element.Footer = GeneralParam.GetString(GP_GROUP, Prefix + ".Footer", String.Empty);
      _element.FooterCashin = GeneralParam.GetString(GP_GROUP, Prefix + ".Footer.CashIn", String.Empty);
      _element.FooterDev = GeneralParam.GetString(GP_GROUP, Prefix + ".Footer.Dev", String.Empty);
      _element.FooterCancel = GeneralParam.GetString(GP_GROUP, Prefix + ".Footer.Cancel", String.Empty);
      _element.HideTotal = GeneralParam.GetBoolean(GP_GROUP, Prefix + ".HideTotal", false);
      _element.HideCurrencySymbol = GeneralParam.GetBoolean(GP_GROUP, Prefix + ".HideCurrencySymbol", false);
      _element.TotalInLetters = GeneralParam.GetBoolean(GP_GROUP, Prefix + ".TotalInLetters", false);
      _element.CashInVoucherTitle = GeneralParam.GetString(GP_GROUP, Prefix + ".CashInVoucherTitle", String.Empty);
      _element.CashOutVoucherTitle = GeneralParam.GetString(GP_GROUP, Prefix + ".CashOutVoucherTitle", String.Empty);

      return _element;
    } // ReadSplitElement
  } // SplitBusinessLogic
}
