/*
 * Splits a redeemable balance into a devolution part, capped by a maximum, and a prize part, then
 * derives per-tax amounts, a tax return, a service charge, tax custody and a cash rounding
 * adjustment to reach the payable amount; it also renders HTML table rows listing the withheld
 * taxes. Every constructor runs Init, which reads tax, split and general parameters once and
 * stores ratios, custody settings, the rounding step and service-charge rates in fields. Compute
 * then reads those fields and writes Devolution, Prize, tax amounts, TaxReturn, ServiceCharge and
 * DecimalRounding back into the instance. TotalPayable and TotalPayableWithoutTaxes only sum those
 * fields, so they reflect the most recent Compute, CalculateDevolutionCustody or TaxesHtml call.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading;

namespace WELVOLIA.Common
{
	public class DevolutionPrizeParts
	{
		public Currency Devolution = (Currency)decimal.Zero;

		public Currency Prize = (Currency)decimal.Zero;

		/// <summary>
		/// Part of Devolution that Compute subtracts before building the recharge-based service
		/// charge base; nothing here sets it, so callers assign it.
		/// </summary>
		public Currency DevolutionOnlyCancellable = (Currency)decimal.Zero;

		public TaxReturnMode TaxReturnMode;

		/// <summary>
		/// Scale 1 with a zero mantissa, so this starts at 0.0; Init replaces it only when a tax
		/// return mode is configured.
		/// </summary>
		public decimal TaxReturnTolerance = new decimal(0, 0, 0, false, (byte)1);

		public bool PrizeCouponEnabled;

		public decimal PrizeCouponRatio;

		/// <summary>
		/// Mantissa 10 at scale 1 gives 1.0, the value kept when prize coupons are not enabled or
		/// Init returns early.
		/// </summary>
		public decimal RechargeRatio = new decimal(10, 0, 0, false, (byte)1);

		public Currency TaxReturn = (Currency)decimal.Zero;

		public Currency DecimalRounding = (Currency)decimal.Zero;

		public bool DecimalRoundingEnabled;

		/// <summary>
		/// Cash rounding step in cents; Init keeps it above 1 only when decimal rounding is
		/// enabled, otherwise it is 1.
		/// </summary>
		public long RoundToCents;

		public ServiceChargeMode ServiceChargeMode;

		public decimal ServiceCharge;

		public decimal ServiceChargeOnRefund;

		public decimal ServiceChargeOnPrize;

		private TaxParameters m_taxes;

		private bool m_promotion_with_taxes;

		private bool m_is_tournament_prize_payout;

		/// <summary>
		/// The service-charge rates below are fractions, not percents, for example 0.025 for a
		/// configured 2.5.
		/// </summary>
		private decimal m_service_charge_on_winner_prize;

		private decimal m_service_charge_on_winner_refund;

		private decimal m_service_charge_on_loser_refund;

		private decimal m_service_charge_recharge_ratio;

		private decimal m_service_charge_tax_custody_pct;

		private int m_service_charge_tax_custody_decimals = 2;

		private bool m_tax_custody_enabled;

		private decimal m_tax_custody_pct;

		public Currency DevolutionCustody;

		public Currency MaxDevolutionCustody = (Currency)decimal.Zero;

		private TaxCustody.TaxCustodyType m_tax_custody_type;

		private bool IsChipsOperation;

		private Bralavia.Constants.Legacy.ENUM_TAX_TYPE TaxType;

		public TaxParameters Taxes
		{
			get
			{
				return m_taxes;
			}
		}

		public bool IsPromotionWithTaxes
		{
			get
			{
				return m_promotion_with_taxes;
			}
		}

		public bool IsTournamentPrizePayout
		{
			get
			{
				return m_is_tournament_prize_payout;
			}
		}

		/// <summary>
		/// Reads the general parameter that switches tax handling to per-ticket amounts; it
		/// defaults to false when unset.
		/// </summary>
		public static bool CashierTaxOnPrizeMode()
		{
			return GeneralParam.GetBoolean("Cashier", "Tax.OnPrizeMode", false);
		}

		/// <summary>
		/// Returns 0 when custody is disabled or the custody type does not cover this kind of
		/// operation. Otherwise it overwrites Devolution and Prize as a side effect. For example,
		/// Balance 150 and MaxDevolution 100 give Devolution 100 and Prize 50, and a negative
		/// MaxDevolution counts as 0.
		/// </summary>
		public decimal CalculateDevolutionCustody(Currency Balance, Currency MaxDevolution, bool IsChipsPurchaseWithCashOut)
		{
			decimal custody = decimal.Zero;
			try
			{
				if (!this.m_tax_custody_enabled)
				{
					return custody;
				}
				// OnlyMachines skips chip purchases with cash out, OnlyGamingTables handles only
				// those, Both handles every case, and any other type returns 0.
				switch (this.m_tax_custody_type)
				{
				case TaxCustody.TaxCustodyType.OnlyMachines:
					if (IsChipsPurchaseWithCashOut)
					{
						return custody;
					}
					break;
				case TaxCustody.TaxCustodyType.OnlyGamingTables:
					if (!IsChipsPurchaseWithCashOut)
					{
						return custody;
					}
					break;
				case TaxCustody.TaxCustodyType.Both:
					break;
				default:
					return custody;
				}
				this.Devolution = (Currency)Math.Min((decimal)Balance, Math.Max(decimal.Zero, (decimal)MaxDevolution));
				this.Prize = (Currency)((decimal)Balance - (decimal)this.Devolution);
				custody = new TaxCustody(this.IsChipsOperation).ComputeForDevolution((decimal)this.Devolution, (decimal)this.Prize, (decimal)this.MaxDevolutionCustody, (decimal)MaxDevolution);
			}
			catch (Exception exception)
			{
				Console.Out.WriteLine(exception.Message);
			}
			return custody;
		}

		/// <summary>
		/// Grosses up an amount so that the configured cash-in tax can later be taken from it. Both
		/// settings are percentages, so their product is scaled by 10000. For example, Base 1 with
		/// BasePct 100 and Pct 10 gives 10000 / 9000, about 1.1111. When the cash-in tax is
		/// disabled, Base is returned unchanged.
		/// </summary>
		public static decimal InflateDueToCashInTax(decimal Base)
		{
			decimal result = Base;
			if (Tax.SpecialTaxes.BillIn.IsCashierCashInTaxEnabled())
			{
				decimal basePct = GeneralParam.GetDecimal("Cashier", "CashInTax.BasePct");
				decimal taxPct = GeneralParam.GetDecimal("Cashier", "CashInTax.Pct");
				result = new decimal(10000) * Base / (new decimal(10000) - basePct * taxPct);
			}
			return result;
		}

		public DevolutionPrizeParts()
			: this(IsChipsOperation: false)
		{
		}

		/// <summary>
		/// For a chips operation the given TaxType is ignored and GAMING_TABLES is used instead,
		/// which also makes Init treat the operation as gaming tables.
		/// </summary>
		public DevolutionPrizeParts(bool IsChipsOperation, Bralavia.Constants.Legacy.ENUM_TAX_TYPE TaxType, int Country)
		{
			Init((!IsChipsOperation) ? TaxType : Bralavia.Constants.Legacy.ENUM_TAX_TYPE.GAMING_TABLES, Country);
		}

		public DevolutionPrizeParts(bool IsChipsOperation, Bralavia.Constants.Legacy.ENUM_TAX_TYPE TaxType)
		{
			Init((!IsChipsOperation) ? TaxType : Bralavia.Constants.Legacy.ENUM_TAX_TYPE.GAMING_TABLES);
		}

		public DevolutionPrizeParts(bool IsChipsOperation)
		{
			Init(IsChipsOperation ? Bralavia.Constants.Legacy.ENUM_TAX_TYPE.GAMING_TABLES : Bralavia.Constants.Legacy.ENUM_TAX_TYPE.CASH_IN_TAX_SPLIT1);
		}

		public DevolutionPrizeParts(Bralavia.Constants.Legacy.ENUM_TAX_TYPE TaxType)
		{
			Init(TaxType);
		}

		public DevolutionPrizeParts(Bralavia.Constants.Legacy.ENUM_TAX_TYPE TaxType, int Country)
		{
			Init(TaxType, Country);
		}

		/// <summary>
		/// The full Init runs first and the tax list is then replaced by the country-specific read,
		/// so every other setting still comes from the TaxType-only path.
		/// </summary>
		public void Init(Bralavia.Constants.Legacy.ENUM_TAX_TYPE TaxType, int Country)
		{
			Init(TaxType);
			this.m_taxes = TaxParameters.Read(TaxType, Country);
		}

		/// <summary>
		/// Reads everything Compute later depends on. When the split parameters cannot be read, the
		/// method returns at once; custody, coupon ratios, rounding and service charge then keep
		/// their field initial values, including a RoundToCents of 0, which Compute treats as 1.
		/// </summary>
		public void Init(Bralavia.Constants.Legacy.ENUM_TAX_TYPE TaxType)
		{
			bool isGamingTables = TaxType == Bralavia.Constants.Legacy.ENUM_TAX_TYPE.GAMING_TABLES;
			this.IsChipsOperation = isGamingTables;
			this.m_taxes = TaxParameters.Read(TaxType);
			bool isEnabledCashDeskDraws = CashDeskDrawBusinessLogic.IsEnabledCashDeskDraws(2);
			bool isConceptEnabled = WELVOLIA.CommonA.Misc.ApplySplitConcept();
			decimal splitsConcept = 0;
			// The custody mode is taken before the split read and chooses which RechargeRatio
			// formula applies further down.
			TaxCustody.TaxCustodyMode taxCustodyMode = TaxCustody.ApplyCustodyConfigurationCalculateRatio(isGamingTables);
			var typeSplitsDtoResponse = ((Bralavia.Taxes.Application.Controllers.Interfaces.ISplitController)new Bralavia.Taxes.Application.Controllers.SplitController(Bralavia.Logger.Log.GetLogger())).SplitBusinessLogic.ReadSplitParameters();
			if (!typeSplitsDtoResponse.Success)
			{
				return;
			}
			var splitsAll = typeSplitsDtoResponse.DataOut;
			// Custody settings are stored only when custody is enabled; otherwise
			// m_tax_custody_enabled stays false and CalculateDevolutionCustody returns 0.
			if (TaxCustody.IsEnabled())
			{
				this.m_tax_custody_enabled = true;
				if (isGamingTables)
				{
					this.m_tax_custody_pct = WELVOLIA.CommonA.Misc.GamingTablesTaxCustodyPct();
				}
				else
				{
					this.m_tax_custody_pct = WELVOLIA.CommonA.Misc.TaxCustodyPct();
				}
				this.m_tax_custody_type = (TaxCustody.TaxCustodyType)TaxCustody.Type();
			}
			// Reset to the non-coupon defaults so that only the coupon branch below can change
			// them.
			this.RechargeRatio = new decimal(10, 0, 0, false, (byte)1);
			this.PrizeCouponRatio = decimal.Zero;
			this.PrizeCouponEnabled = false;
			this.TaxReturnMode = TaxReturnMode.None;
			// Coupons need the split flag, need a cash-in share for CompanyA above zero, and are
			// off when cash desk draws are enabled together with TV voucher mode. The CashinPct
			// check happens before ComputeTaxConcepts adjusts the splits.
			if (splitsAll.PrizeCoupon && (!isEnabledCashDeskDraws || !WELVOLIA.CommonA.Misc.IsVoucherModeTV()) && splitsAll.CompanyA.CashinPct > decimal.Zero)
			{
				this.PrizeCouponEnabled = true;
				// This may move part of CompanyA's share to CompanyB and sets splitsConcept, both
				// of which feed the ratios below; a failure is logged but the calculation
				// continues with whatever values the splits hold.
				if (!ComputeTaxConcepts(taxCustodyMode, isGamingTables, isConceptEnabled, ref splitsConcept, ref splitsAll))
				{
					Bralavia.Logger.Log.Error(string.Format("DevolutionPrizeParts > Init: Error during calculation of TaxConcepts. Parameters Splits_concept: {0}, Splits_company_a: {1}, Splits_company_b: {2}", splitsAll.SplitConcept.CashinPct, string.Format("Chips:{0}, CashIn:{1}", splitsAll.CompanyA.ChipsSalePct, splitsAll.CompanyA.CashinPct), string.Format("Chips:{0}, CashIn:{1}", splitsAll.CompanyB.ChipsSalePct, splitsAll.CompanyB.CashinPct)));
				}
				switch (taxCustodyMode)
				{
				// CompanyA's share is first reduced by the custody percent. For example, A 50, B
				// 50 and custody 10 leave a divisor of 45, so RechargeRatio is about 2.2222 and
				// PrizeCouponRatio about 1.1111.
				case TaxCustody.TaxCustodyMode.TaxOnSplit1:
					if (isGamingTables)
					{
						this.RechargeRatio = 100m / (splitsAll.CompanyA.ChipsSalePct - splitsAll.CompanyA.ChipsSalePct * this.m_tax_custody_pct / 100m);
						this.PrizeCouponRatio = splitsAll.CompanyB.ChipsSalePct / (splitsAll.CompanyA.ChipsSalePct - splitsAll.CompanyA.ChipsSalePct * this.m_tax_custody_pct / 100m);
					}
					else
					{
						this.RechargeRatio = 100m / (splitsAll.CompanyA.CashinPct - splitsAll.CompanyA.CashinPct * this.m_tax_custody_pct / 100m);
						this.PrizeCouponRatio = splitsAll.CompanyB.CashinPct / (splitsAll.CompanyA.CashinPct - splitsAll.CompanyA.CashinPct * this.m_tax_custody_pct / 100m);
					}
					break;
				// CompanyA's share is divided by one plus the custody and concept percents. For
				// example, A 50, custody 10 and concept 0 give 50 / 1.1, about 45.45, so
				// RechargeRatio is 2.2.
				case TaxCustody.TaxCustodyMode.TaxOnDeposit:
					if (isGamingTables)
					{
						this.RechargeRatio = 100m / (splitsAll.CompanyA.ChipsSalePct / (1m + (this.m_tax_custody_pct + splitsConcept) / 100m));
						this.PrizeCouponRatio = splitsAll.CompanyB.ChipsSalePct / (splitsAll.CompanyA.ChipsSalePct / (1m + (this.m_tax_custody_pct + splitsConcept) / 100m));
					}
					else
					{
						this.RechargeRatio = 100m / (splitsAll.CompanyA.CashinPct / (1m + (this.m_tax_custody_pct + splitsConcept) / 100m));
						this.PrizeCouponRatio = splitsAll.CompanyB.CashinPct / (splitsAll.CompanyA.CashinPct / (1m + (this.m_tax_custody_pct + splitsConcept) / 100m));
					}
					break;
				// With no custody adjustment, A 50 and B 50 give a RechargeRatio of 2 and a
				// PrizeCouponRatio of 1.
				default:
					if (isGamingTables)
					{
						this.RechargeRatio = 100m / splitsAll.CompanyA.ChipsSalePct;
						this.PrizeCouponRatio = splitsAll.CompanyB.ChipsSalePct / splitsAll.CompanyA.ChipsSalePct;
					}
					else
					{
						this.RechargeRatio = 100m / splitsAll.CompanyA.CashinPct;
						this.PrizeCouponRatio = splitsAll.CompanyB.CashinPct / splitsAll.CompanyA.CashinPct;
					}
					break;
				}
				// A tax return mode is read only when coupons actually yield something; the
				// tolerance is configured in cents, so 5 becomes 0.05.
				if (this.PrizeCouponRatio > decimal.Zero)
				{
					try
					{
						this.TaxReturnMode = (TaxReturnMode)GeneralParam.GetInt32("Cashier", "ReturnTaxesOnPrizeCupon", 0);
						if (this.TaxReturnMode != 0)
						{
							this.TaxReturnTolerance = 0.01m * (decimal)GeneralParam.GetInt32("Cashier", "ReturnTaxesOnPrizeCupon.ToleranceCents", 0);
						}
					}
					catch (Exception ex)
					{
						Bralavia.Logger.Log.Exception(ex);
					}
				}
			}
			this.DecimalRoundingEnabled = false;
			// MinCashableCents defaults to 1. Zero or negative values become 1, and a step above 1
			// survives only when DecimalRoundingEnabled is set; otherwise it falls back to 1,
			// which makes Compute's rounding remainder always 0.
			this.RoundToCents = GeneralParam.GetInt64("Cashier", "MinCashableCents", 1L);
			if (this.RoundToCents <= 0)
			{
				this.RoundToCents = 1L;
			}
			else if (this.RoundToCents > 1)
			{
				this.DecimalRoundingEnabled = GeneralParam.GetBoolean("Cashier", "DecimalRoundingEnabled");
				if (!this.DecimalRoundingEnabled)
				{
					this.RoundToCents = 1L;
				}
			}
			// Service-charge state is cleared before the optional read so that a disabled charge
			// leaves every rate at zero.
			this.ServiceChargeMode = ServiceChargeMode.None;
			this.m_service_charge_on_winner_prize = decimal.Zero;
			this.m_service_charge_on_winner_refund = decimal.Zero;
			this.m_service_charge_on_loser_refund = decimal.Zero;
			this.m_service_charge_recharge_ratio = decimal.Zero;
			if (this.IsServiceChargeEnabled(isGamingTables))
			{
				this.GetServiceCharge(isGamingTables);
			}
		}

		/// <summary>
		/// The chips and cash-in paths read different parameter groups, and IsMexicoRouteEnabled
		/// disables the charge whatever the group says.
		/// </summary>
		public bool IsServiceChargeEnabled(bool IsChipsOperation)
		{
			string groupKey = "Cashier.ServiceCharge";
			if (IsChipsOperation)
			{
				groupKey = "GamingTables.ServiceCharge";
			}
			if (WELVOLIA.CommonA.Misc.IsMexicoRouteEnabled())
			{
				return false;
			}
			return GeneralParam.GetBoolean(groupKey, "Enabled");
		}

		/// <summary>
		/// The percentages become fractions rounded to 4 decimals and clamped at zero. The recharge
		/// base defaults to 100, which gives 1.0, and the custody decimals are capped at 2.
		/// RechargeRatio is grossed up by the cash-in tax only when a mode is set. Any exception
		/// ends the read silently and keeps the values assigned so far.
		/// </summary>
		public void GetServiceCharge(bool IsChipsOperation)
		{
			string group_key = "Cashier.ServiceCharge";
			if (IsChipsOperation)
			{
				group_key = "GamingTables.ServiceCharge";
			}
			try
			{
				this.ServiceChargeMode = (ServiceChargeMode)GeneralParam.GetInt32(group_key, "Mode", 0);
				if (this.ServiceChargeMode != 0)
				{
					this.m_service_charge_on_loser_refund = Math.Max(decimal.Zero, Math.Round(0.01m * GeneralParam.GetDecimal(group_key, "OnLoser.RefundPct"), 4, MidpointRounding.AwayFromZero));
					this.m_service_charge_on_winner_refund = Math.Max(decimal.Zero, Math.Round(0.01m * GeneralParam.GetDecimal(group_key, "OnWinner.RefundPct"), 4, MidpointRounding.AwayFromZero));
					this.m_service_charge_on_winner_prize = Math.Max(decimal.Zero, Math.Round(0.01m * GeneralParam.GetDecimal(group_key, "OnWinner.PrizePct"), 4, MidpointRounding.AwayFromZero));
					this.m_service_charge_recharge_ratio = Math.Max(decimal.Zero, Math.Round(0.01m * GeneralParam.GetDecimal(group_key, "OnRecharge.BasePct", 100m), 4, MidpointRounding.AwayFromZero));
					this.m_service_charge_tax_custody_pct = GeneralParam.GetDecimal(group_key, "ChargeTaxCustodyPct");
					this.m_service_charge_tax_custody_decimals = Math.Min(GeneralParam.GetInt32(group_key, "ChargeTaxCustodyDecimals", 2), 2);
					this.RechargeRatio = DevolutionPrizeParts.InflateDueToCashInTax(this.RechargeRatio);
				}
			}
			catch
			{
			}
		}

		/// <summary>
		/// Redeemable promotions and tournament payouts replace the tax list with their own taxes
		/// and set flags that make Compute and CalculatePrize treat the whole amount as prize, with
		/// Devolution 0.
		/// </summary>
		public DevolutionPrizeParts(bool IsChipsOperation, OperationCode OpCode)
			: this(IsChipsOperation)
		{
			if (OpCode == OperationCode.APPLY_PROMOTION || OpCode == OperationCode.MB_REQUEST_PROMO || OpCode == OperationCode.MB_REQUEST_PROMO_TO_PLAY)
			{
				this.m_promotion_with_taxes = true;
				this.m_taxes = TaxParameters.ReadReedemablePromotionTaxes();
			}
			else if (Cashier.IsATournamentPrizePayoutOperationCode(OpCode))
			{
				this.m_promotion_with_taxes = false;
				this.m_is_tournament_prize_payout = true;
				this.m_taxes = TaxParameters.ReadTournamentPrizeTaxes();
			}
		}

		public void Compute(Currency TotalRedeemable, Currency MaxDevolution, bool IsApplyTaxes, bool IsParamEnabled)
		{
			this.Compute(TotalRedeemable, MaxDevolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut: false);
		}

		public void Compute(Currency TotalRedeemable, Currency MaxDevolution, bool IsApplyTaxes, bool IsParamEnabled, bool IsChipsPurchaseWithCashOut)
		{
			this.Compute(TotalRedeemable, MaxDevolution, IsApplyTaxes, IsParamEnabled, IsChipsPurchaseWithCashOut, null);
		}

		/// <summary>
		/// Adds one cloned TaxParameter per ticket to Tax.SplitedAmounts, each holding that
		/// ticket's prize and tax. Tickets whose validation number is already listed are skipped,
		/// so the repeated calls made by Compute's loop add no duplicates. The result is false only
		/// when an exception was logged.
		/// </summary>
		private bool SplitTickets(List<WELVOLIA.Common.VoucherValidationNumber> TicketOperationParams, Currency MaxDevolution, bool IsApplyTaxes, bool IsParamEnabled, ref TaxParameter Tax)
		{
			Currency prize = default(Currency);
			try
			{
				if (Tax.SplitedAmounts == null)
				{
					Tax.SplitedAmounts = new List<TaxParameter>();
				}
				foreach (WELVOLIA.Common.VoucherValidationNumber TicketOcrParam in TicketOperationParams)
				{
					bool alreadySplit = false;
					foreach (TaxParameter splitedAmount in Tax.SplitedAmounts)
					{
						if (splitedAmount.ValidationNumber == TicketOcrParam.ValidationNumber)
						{
							alreadySplit = true;
							break;
						}
					}
					if (!alreadySplit)
					{
						TaxParameter taxParameter = Tax.Clone();
						// UpdateDevolution false keeps the shared Devolution field from being
						// overwritten by a single ticket's split.
						prize = this.CalculatePrize(TicketOcrParam.Amount, MaxDevolution, IsParamEnabled, UpdateDevolution: false);
						taxParameter.TaxBase = prize;
						bool applyTaxes;
						// Tickets with CreatedTerminalType 1 are taxed according to the
						// ticket-payment collection setting rather than IsApplyTaxes; when that
						// setting exempts them, IsGrossAmount is cleared so CalculateTax returns 0
						// for them.
						if (TicketOcrParam.CreatedTerminalType == 1)
						{
							applyTaxes = !WELVOLIA.Common.Tax.ApplyTaxCollectionTicketPayment();
							if (!applyTaxes)
							{
								TicketOcrParam.IsGrossAmount = false;
							}
						}
						else
						{
							applyTaxes = IsApplyTaxes;
						}
						taxParameter.TaxAmount = this.CalculateTax(prize, applyTaxes, IsParamEnabled, Tax, TicketOcrParam.IsGrossAmount);
						this.CalculateRoundedValues(prize, applyTaxes, IsParamEnabled, Tax);
						taxParameter.ValidationNumber = TicketOcrParam.ValidationNumber;
						Tax.SplitedAmounts.Add(taxParameter);
					}
				}
				return true;
			}
			catch (Exception exception)
			{
				Bralavia.Logger.Log.Exception(exception);
			}
			return false;
		}

		/// <summary>
		/// Net amounts carry no tax. When the tax waiver and IsParamEnabled both hold, the whole
		/// prize is taxed with no threshold. Otherwise tax applies only when the prize is strictly
		/// above PrizeThreshold, so a prize of 1000 against a threshold of 1000 gives 0. Results
		/// are rounded to cents, half away from zero.
		/// </summary>
		private Currency CalculateTax(Currency Prize, bool IsApplyTaxes, bool IsParamEnabled, TaxParameter ApplyTax, bool IsGrossAmount = true)
		{
			if (!IsGrossAmount)
			{
				return decimal.Zero;
			}
			if (((Bralavia.Taxes.Application.Controllers.Interfaces.ITaxController)new Bralavia.Taxes.Application.Controllers.TaxController(Bralavia.Logger.Log.GetLogger())).TaxBusinessLogic.EnableTitoTaxWaiver(IsApplyTaxes) && IsParamEnabled)
			{
				return (Currency)Math.Round((decimal)Prize * ApplyTax.TaxPct, 2, MidpointRounding.AwayFromZero);
			}
			if (!(Prize > ApplyTax.PrizeThreshold))
			{
				return decimal.Zero;
			}
			return (Currency)Math.Round((decimal)Prize * ApplyTax.TaxPct, 2, MidpointRounding.AwayFromZero);
		}

		/// <summary>
		/// Follows CalculateTax's rules but works on the prize rounded by the tax's rounding mode,
		/// then rounds the resulting tax the same way, and stores both on ApplyTax. It has no
		/// net-amount shortcut.
		/// </summary>
		private void CalculateRoundedValues(Currency Prize, bool IsApplyTaxes, bool IsParamEnabled, TaxParameter ApplyTax)
		{
			ApplyTax.BaseTaxAmountRounded = TaxParameters.RoundValue(Prize, ApplyTax.TaxRoundingMode);
			Currency taxAmount;
			if (((Bralavia.Taxes.Application.Controllers.Interfaces.ITaxController)new Bralavia.Taxes.Application.Controllers.TaxController(Bralavia.Logger.Log.GetLogger())).TaxBusinessLogic.EnableTitoTaxWaiver(IsApplyTaxes) && IsParamEnabled)
			{
				taxAmount = (Currency)Math.Round((decimal)ApplyTax.BaseTaxAmountRounded * ApplyTax.TaxPct, 2, MidpointRounding.AwayFromZero);
			}
			else
			{
				taxAmount = ((!(ApplyTax.BaseTaxAmountRounded > ApplyTax.PrizeThreshold)) ? ((Currency)decimal.Zero) : ((Currency)Math.Round((decimal)ApplyTax.BaseTaxAmountRounded * ApplyTax.TaxPct, 2, MidpointRounding.AwayFromZero)));
			}
			ApplyTax.TaxAmountRounded = TaxParameters.RoundValue(taxAmount, ApplyTax.TaxRoundingMode);
		}

		/// <summary>
		/// Iterates to find the payable amount. Each pass splits the current amount into devolution
		/// and prize, taxes the prize, applies the tax return and service charge, and checks the
		/// payable against the rounding step. Without decimal rounding, redeemable drops by 0.01
		/// per pass until the payable in cents is a multiple of the step or redeemable reaches
		/// zero.
		/// </summary>
		public void Compute(Currency TotalRedeemable, Currency MaxDevolution, bool IsApplyTaxes, bool IsParamEnabled, bool IsChipsPurchaseWithCashOut, List<WELVOLIA.Common.VoucherValidationNumber> TicketOperationParams)
		{
			bool computationWithoutDevolution = WELVOLIA.CommonA.Misc.PrizeComputationWithoutDevolution();
			// The loop cap is at least 100 and allows one pass per cent of the total plus 100; for
			// example, 12.34 allows 1334 passes.
			long maxIterations = Math.Max(100L, 100 + (long)(decimal)(TotalRedeemable * 100));
			Currency redeemable = TotalRedeemable;
			long roundCents = Math.Max(1L, RoundToCents);
			// In TITO mode, except Mico2, any taxed payout gets no devolution.
			if (TITO.Utils.IsTitoMode() && !TITO.Utils.IsMico2() && IsApplyTaxes)
			{
				MaxDevolution = (Currency)decimal.Zero;
			}
			for (long iteration = 0L; iteration < maxIterations; iteration++)
			{
				Currency amount = (Currency)Math.Max(decimal.Zero, (decimal)redeemable);
				if (((Bralavia.Taxes.Application.Controllers.Interfaces.ITaxController)new Bralavia.Taxes.Application.Controllers.TaxController(Bralavia.Logger.Log.GetLogger())).TaxBusinessLogic.EnableTitoTaxWaiver(true) && IsParamEnabled)
				{
					Devolution = (Currency)Math.Min((decimal)amount, Math.Max(0m, (decimal)MaxDevolution));
				}
				else if (computationWithoutDevolution || m_promotion_with_taxes || IsTournamentPrizePayout)
				{
					Devolution = (Currency)decimal.Zero;
				}
				else
				{
					Devolution = (Currency)Math.Min((decimal)amount, Math.Max(0m, (decimal)MaxDevolution));
				}
				TaxCustody taxCustody = new TaxCustody(IsChipsPurchaseWithCashOut);
				amount = (Currency)((decimal)amount - (decimal)Devolution);
				Prize = amount;
				// Custody is computed from this pass's split, while Prize and Devolution are then
				// reset from TotalRedeemable through CalculatePrize.
				DevolutionCustody = (Currency)taxCustody.ComputeForDevolution((decimal)Devolution, (decimal)Prize, (decimal)MaxDevolutionCustody, (decimal)MaxDevolution);
				Prize = CalculatePrize(TotalRedeemable, MaxDevolution, IsParamEnabled);
				for (short taxIndex = 0; taxIndex < Taxes.Count; taxIndex = (short)(taxIndex + 1))
				{
					TaxParameter Tax = Taxes[taxIndex];
					// Per-ticket taxes are used only when tax-on-prize mode is set and at least
					// one ticket is given; otherwise each tax is computed on the whole Prize.
					if ((TicketOperationParams != null && CashierTaxOnPrizeMode()) && (TicketOperationParams != null && TicketOperationParams.Count > 0))
					{
						SplitTickets(TicketOperationParams, MaxDevolution, IsApplyTaxes, IsParamEnabled, ref Tax);
					}
					else
					{
						Tax.TaxAmount = CalculateTax(Prize, IsApplyTaxes, IsParamEnabled, Tax);
						CalculateRoundedValues(Prize, IsApplyTaxes, IsParamEnabled, Tax);
					}
				}
				TaxReturn = decimal.Zero;
				if (TaxReturnMode != 0)
				{
					// The coupon amount is Devolution times PrizeCouponRatio, rounded to cents,
					// plus the tolerance. Total mode returns that amount's tax for each tax,
					// capped at the taxes actually charged. Partial mode returns all the taxes or
					// none, depending on whether Prize fits within the coupon amount.
					decimal couponAmount = Math.Round((decimal)(Devolution * (Currency)PrizeCouponRatio), 2, MidpointRounding.AwayFromZero);
					couponAmount += TaxReturnTolerance;
					decimal taxReturn = default(decimal);
					switch (TaxReturnMode)
					{
					case TaxReturnMode.Total:
					{
						foreach (TaxParameter tax in Taxes)
						{
							taxReturn += Math.Round(couponAmount * (decimal)tax.TaxPct, 2, MidpointRounding.AwayFromZero);
						}
						taxReturn = Math.Min(taxReturn, (decimal)TotalTaxesAmount);
						TaxReturn = (Currency)taxReturn;
						break;
					}
					case TaxReturnMode.Partial:
						if ((decimal)Prize <= couponAmount)
						{
							TaxReturn = TotalTaxesAmount;
						}
						else
						{
							TaxReturn = decimal.Zero;
						}
						break;
					case TaxReturnMode.None:
						TaxReturn = decimal.Zero;
						break;
					}
				}
				ServiceCharge = default(decimal);
				if (ServiceChargeMode != 0)
				{
					Currency prizeBase;
					Currency refundBase;
					switch (ServiceChargeMode)
					{
					default:
						prizeBase = decimal.Zero;
						refundBase = decimal.Zero;
						break;
					case ServiceChargeMode.EnabledPrizeComputedOnRecharge:
					{
						// The base is split between recharge and prize. For example, a refundable
						// 100 with both ratios at 1.0 gives a recharge base of 100; with Prize 30
						// the total is 130, the prize base 30 and the refund base 100.
						Currency refundable = (Currency)((decimal)Devolution - (decimal)DevolutionOnlyCancellable);
						Currency rechargeBase = (Currency)Math.Round((decimal)(refundable * (Currency)RechargeRatio), 2, MidpointRounding.AwayFromZero);
						// This second rounding uses the default midpoint mode, which rounds halves
						// to even, unlike the away-from-zero rounding around it.
						rechargeBase = (Currency)Math.Round((decimal)(rechargeBase * (Currency)m_service_charge_recharge_ratio), 2);
						Currency total = (Currency)((decimal)refundable + (decimal)Prize);
						prizeBase = (Currency)Math.Max(decimal.Zero, (decimal)total - (decimal)rechargeBase);
						refundBase = (Currency)Math.Max(decimal.Zero, (decimal)total - (decimal)prizeBase);
						break;
					}
					case ServiceChargeMode.EnabledPrizeComputedOnDeposit:
						prizeBase = Prize;
						refundBase = Devolution;
						break;
					}
					// A positive prize base marks a winner, who pays both the refund and prize
					// rates; otherwise only the loser refund rate applies.
					if (prizeBase > decimal.Zero)
					{
						ServiceChargeOnRefund = Math.Round((decimal)(refundBase * (Currency)m_service_charge_on_winner_refund), 2, MidpointRounding.AwayFromZero);
						ServiceChargeOnPrize = Math.Round((decimal)(prizeBase * (Currency)m_service_charge_on_winner_prize), 2, MidpointRounding.AwayFromZero);
						ServiceCharge = ServiceChargeOnRefund + ServiceChargeOnPrize;
					}
					else
					{
						ServiceChargeOnRefund = Math.Round((decimal)(refundBase * (Currency)m_service_charge_on_loser_refund), 2, MidpointRounding.AwayFromZero);
						ServiceChargeOnPrize = decimal.Zero;
						ServiceCharge = ServiceChargeOnRefund + ServiceChargeOnPrize;
					}
					// When the whole tax amount is being returned, the service charge is returned
					// with it.
					if (TaxReturn > decimal.Zero && TaxReturn == (Currency)(decimal)TotalTaxesAmount)
					{
						TaxReturn = (Currency)((decimal)TaxReturn + ServiceCharge);
					}
				}
				DecimalRounding = decimal.Zero;
				decimal payable;
				// The remainder is measured on the same total the caller will pay: with taxes and
				// custody, or without both.
				if (IsApplyTaxes)
				{
					payable = (decimal)TotalPayable;
				}
				else
				{
					payable = (decimal)TotalPayableWithoutTaxes;
				}
				// For example, a payable of 12.37 with a step of 5 cents gives 1237 % 5 = 2.
				long remainderCents = (long)Math.Round(payable * 100m, 0, MidpointRounding.AwayFromZero) % roundCents;
				if (DecimalRoundingEnabled)
				{
					// With rounding enabled the remainder becomes a signed adjustment to the
					// nearest step: below half rounds down, half or more rounds up. Example:
					// remainder 2 of step 5 gives -2 (12.35); remainder 3 gives +2 (12.40).
					remainderCents = ((!(remainderCents * 2 >= roundCents)) ? (-remainderCents) : (roundCents - remainderCents));
					// With the remainder of 2 from a 5-cent step, this stores -0.02; the loop ends
					// after one pass because the difference is paid as DecimalRounding rather than
					// searched for.
					DecimalRounding = (Currency)Math.Round((decimal)remainderCents / 100m, 2, MidpointRounding.AwayFromZero);
					break;
				}
				if (remainderCents == 0 || redeemable == decimal.Zero)
				{
					break;
				}
				redeemable = (Currency)((decimal)redeemable - 0.01m);
			}
		}

		/// <summary>
		/// Clamps Amount at zero and removes a devolution capped by a non-negative MaxDevolution,
		/// using the same three-way rule as Compute. For example, 150 with a maximum of 100 returns
		/// 50. Promotions, tournament payouts and prize-without-devolution mode give devolution 0
		/// unless the tax waiver with IsParamEnabled takes precedence.
		/// </summary>
		private Currency CalculatePrize(Currency Amount, Currency MaxDevolution, bool IsParamEnabled, bool UpdateDevolution = true)
		{
			Currency devolution = (Currency)decimal.Zero;
			Currency prize = (Currency)Math.Max(decimal.Zero, (decimal)Amount);
			if (((Bralavia.Taxes.Application.Controllers.Interfaces.ITaxController)new Bralavia.Taxes.Application.Controllers.TaxController(Bralavia.Logger.Log.GetLogger())).TaxBusinessLogic.EnableTitoTaxWaiver(true) && IsParamEnabled)
			{
				devolution = (Currency)Math.Min((decimal)prize, Math.Max(0m, (decimal)MaxDevolution));
			}
			else if (WELVOLIA.CommonA.Misc.PrizeComputationWithoutDevolution() || m_promotion_with_taxes || IsTournamentPrizePayout)
			{
				devolution = (Currency)decimal.Zero;
			}
			else
			{
				devolution = (Currency)Math.Min((decimal)prize, Math.Max(0m, (decimal)MaxDevolution));
			}
			prize = (Currency)((decimal)prize - (decimal)devolution);
			if (UpdateDevolution)
			{
				Devolution = devolution;
			}
			return prize;
		}

		public static string GetTaxesHtml(decimal Amount, bool ThirdCol, bool Pct, bool IsChipsOperation, bool IsApplyTaxes, OperationCode OperationCode)
		{
			return DevolutionPrizeParts.GetTaxesHtml(Amount, ThirdCol, Pct, IsChipsOperation, IsApplyTaxes, OperationCode, Bralavia.Constants.Legacy.ENUM_TAX_TYPE.CASH_IN_TAX_SPLIT1, 0);
		}

		/// <summary>
		/// Jackpot tax types are built from TaxType and country, while other types use the
		/// operation-based taxes; TaxType is stored afterward because the constructors do not keep
		/// it.
		/// </summary>
		public static string GetTaxesHtml(decimal Amount, bool ThirdCol, bool Pct, bool IsChipsOperation, bool IsApplyTaxes, OperationCode OperationCode, Bralavia.Constants.Legacy.ENUM_TAX_TYPE TaxType, int CountryId)
		{
			DevolutionPrizeParts devolutionPrizeParts;
			if (WELVOLIA.Common.IRS.JackpotTax.IsApply(TaxType))
			{
				devolutionPrizeParts = new DevolutionPrizeParts(TaxType, CountryId);
			}
			else
			{
				devolutionPrizeParts = new DevolutionPrizeParts(IsChipsOperation, OperationCode);
			}
			devolutionPrizeParts.TaxType = TaxType;
			return devolutionPrizeParts.TaxesHtml(Amount, ThirdCol, Pct, IsApplyTaxes);
		}

		public static string GetTaxesHtml(decimal Amount, bool ThirdCol, bool Pct, bool IsChipsOperation, bool IsApplyTaxes, OperationCode OperationCode, Currency CalculatedTaxAmount, Currency SecondCalculatedTaxAmount, Currency ThirdCalculatedTaxAmount = default(Currency))
		{
			DevolutionPrizeParts devolutionPrizeParts = new DevolutionPrizeParts(IsChipsOperation, OperationCode);
			// In tax-on-prize mode with any precomputed amount nonzero, one withholding row shows
			// their sum. The null list passed here is never iterated, because that same condition
			// selects the sum branch.
			if (CashierTaxOnPrizeMode() && (CalculatedTaxAmount != decimal.Zero || SecondCalculatedTaxAmount != decimal.Zero || ThirdCalculatedTaxAmount != decimal.Zero))
			{
				return devolutionPrizeParts.TaxesHtml(null, ThirdCol, Pct, (Currency)((decimal)CalculatedTaxAmount + (decimal)SecondCalculatedTaxAmount + (decimal)ThirdCalculatedTaxAmount));
			}
			return devolutionPrizeParts.TaxesHtml(Amount, ThirdCol, Pct, IsApplyTaxes);
		}

		/// <summary>
		/// Sets Prize to Amount and recomputes TaxAmount on the shared TaxParameter objects,
		/// skipping taxes with a zero percent. The waiver lets untaxed operations show 0 and lets
		/// taxes without a threshold charge the full prize. Otherwise a prize at or below the
		/// threshold also gets its TaxPct zeroed, so the row shows a zero percent.
		/// </summary>
		public string TaxesHtml(decimal Amount, bool ThirdCol, bool Pct, bool IsApplyTaxes)
		{
			Prize = Amount;
			List<TaxParameter> list = new List<TaxParameter>();
			Bralavia.Taxes.Application.Controllers.Interfaces.ITaxController taxController = new Bralavia.Taxes.Application.Controllers.TaxController(Bralavia.Logger.Log.GetLogger());
			foreach (TaxParameter tax in Taxes)
			{
				if (!(tax.TaxPct > decimal.Zero))
				{
					continue;
				}
				if (!IsApplyTaxes && taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true))
				{
					tax.TaxAmount = decimal.Zero;
				}
				else if (taxController.TaxBusinessLogic.EnableTitoTaxWaiver(true) && tax.PrizeThreshold <= decimal.Zero)
				{
					tax.TaxAmount = (Currency)Math.Round((decimal)Prize * tax.TaxPct, 2, MidpointRounding.AwayFromZero);
				}
				else
				{
					tax.TaxAmount = ((!(Prize > tax.PrizeThreshold)) ? ((Currency)decimal.Zero) : ((Currency)Math.Round((decimal)Prize * tax.TaxPct, 2, MidpointRounding.AwayFromZero)));
					tax.TaxPct = ((!(Prize > tax.PrizeThreshold)) ? ((Percentage)decimal.Zero) : tax.TaxPct);
				}
				list.Add(tax);
			}
			return TaxesHtml(list, ThirdCol, Pct, decimal.Zero);
		}

		/// <summary>
		/// Builds table rows with an optional leading 5% spacer cell. With several taxes, each row
		/// shows the tax name, percent and negated amount, and that negation is written back into
		/// the TaxParameter. With a single tax, a generic withholding label is used, showing the
		/// percent only when Pct is set.
		/// </summary>
		private string TaxesHtml(List<TaxParameter> Taxes, bool ThirdCol, bool Pct, Currency CalculatedTaxAmount)
		{
			CashierSessionInfo cashierSessionInfo = CommonCashierInformation.CashierSessionInfo();
			// When the current culture's name is empty, the thread culture's name is used to find
			// the currency symbol that is stripped from amounts in dual-currency mode.
			string currencySymbol = new RegionInfo((CultureInfo.CurrentCulture.Name != string.Empty ? CultureInfo.CurrentCulture : Thread.CurrentThread.CurrentCulture).Name).CurrencySymbol;
			bool isDualCurrency = Bralavia.CommonExtended.CashierInfo.IsFloorDualCurrencyEnabled();
			string currencyPrefix;
			if (isDualCurrency)
			{
				// In dual-currency mode the national currency uses the configured symbol and other
				// currencies use their ISO code, followed by a space.
				if (cashierSessionInfo.CurrentIsoCodeIsNacional.HasValue && cashierSessionInfo.CurrentIsoCodeIsNacional.Value)
				{
					currencyPrefix = GeneralParam.GetString("BralaviaGUI", "CurrencySymbol") + " ";
				}
				else
				{
					currencyPrefix = cashierSessionInfo.CurrentIsoCode + " ";
				}
			}
			else
			{
				currencyPrefix = string.Empty;
			}
			string html = "";
			if (CashierTaxOnPrizeMode() && CalculatedTaxAmount != decimal.Zero)
			{
				html += "<tr>";
				if (ThirdCol)
				{
					html += "  <td width='5%'></td>";
				}
				html = html + "    <td align=\"left\"  width=\"65%\">" + Resource.String("STR_VOUCHER_HANDPAY_WITHHOLDING") + ":</td>";
				html += "    <td align=\"right\" width=\"30%\">";
				html += currencyPrefix;
				html = ((!isDualCurrency) ? (html + CalculatedTaxAmount + "</td>") : (html + CalculatedTaxAmount.ToString().Replace(currencySymbol, null) + "</td>"));
				html += "</tr>";
			}
			else
			{
				foreach (TaxParameter Tax in Taxes)
				{
					if (Taxes.Count > 1)
					{
						html += "<tr>";
						if (ThirdCol)
						{
							html += "  <td width='5%'></td>";
						}
						Tax.TaxAmount = (Currency)(-(decimal)Tax.TaxAmount);
						html = html + "    <td align='left' width='65%'>" + Tax.TaxName + " (" + Tax.TaxPct + "):</td>";
						html = ((!isDualCurrency) ? (html + "    <td align='right' width='30%'>" + currencyPrefix + Tax.TaxAmount.ToString() + "</td>") : (html + "    <td align='right' width='30%'>" + currencyPrefix + Tax.TaxAmount.ToString().Replace(currencySymbol, null) + "</td>"));
						html += "</tr>";
						continue;
					}
					html += "<tr>";
					if (ThirdCol)
					{
						html += "  <td width='5%'></td>";
					}
					if (Pct)
					{
						html = html + "    <td align=\"left\"  width=\"65%\">" + Resource.String("STR_VOUCHER_HANDPAY_WITHHOLDING") + " (" + Tax.TaxPct + "):</td>";
					}
					else
					{
						html = html + "    <td align=\"left\"  width=\"65%\">" + Resource.String("STR_VOUCHER_HANDPAY_WITHHOLDING") + ":</td>";
					}
					html = ((!isDualCurrency) ? (html + "    <td align=\"right\" width=\"30%\">" + currencyPrefix + Tax.TaxAmount.ToString() + "</td>") : (html + "    <td align=\"right\" width=\"30%\">" + currencyPrefix + Tax.TaxAmount.ToString().Replace(currencySymbol, null) + "</td>"));
					html += "</tr>";
				}
			}
			return html;
		}

		/// <summary>
		/// Sums TaxAmount over the current tax list, so it reflects whichever of Compute or
		/// TaxesHtml last wrote those amounts.
		/// </summary>
		public Currency TotalTaxesAmount
		{
			get
			{
				Currency currency = (Currency)decimal.Zero;
				foreach (TaxParameter Tax in m_taxes)
				{
					currency = (Currency)((decimal)currency + (decimal)Tax.TaxAmount);
				}
				return currency;
			}
		}

		public bool PrizeThresholdDefined
		{
			get
			{
				foreach (TaxParameter Tax in m_taxes)
				{
					if (Tax.PrizeThreshold > decimal.Zero)
					{
						return true;
					}
				}
				return false;
			}
		}

		public TaxParameter Tax1
		{
			get
			{
				return m_taxes[0];
			}
		}

		public TaxParameter Tax2
		{
			get
			{
				return m_taxes[1];
			}
		}

		public TaxParameter Tax3
		{
			get
			{
				return m_taxes[2];
			}
		}

		/// <summary>
		/// Devolution plus Prize, minus taxes and service charge, plus the tax return, rounding
		/// adjustment and devolution custody.
		/// </summary>
		public Currency TotalPayable
		{
			get
			{
				return (Currency)((decimal)Devolution + (decimal)Prize - (decimal)TotalTaxesAmount + (decimal)TaxReturn - ServiceCharge + (decimal)DecimalRounding + (decimal)DevolutionCustody);
			}
		}

		/// <summary>
		/// The same total as TotalPayable but leaving out both the taxes and the devolution
		/// custody.
		/// </summary>
		public Currency TotalPayableWithoutTaxes
		{
			get
			{
				return (Currency)((decimal)Devolution + (decimal)Prize + (decimal)TaxReturn - ServiceCharge + (decimal)DecimalRounding);
			}
		}

		/// <summary>
		/// Shifts a concept share between splits and reports it through SplitsConcept. In
		/// TaxOnSplit1 mode the share is CompanyA's percent times the concept percent; for example,
		/// A 60, B 40 and concept 10 give 6, leaving A 54 and B 46. TaxOnDeposit only sets
		/// SplitsConcept to the concept percent, and every other case leaves both unchanged. It
		/// returns false only after logging an exception.
		/// </summary>
		internal static bool ComputeTaxConcepts(TaxCustody.TaxCustodyMode TaxCustodyMode, bool IsChipsOperation, bool IsConceptEnabled, ref decimal SplitsConcept, ref Bralavia.Taxes.Application.BusinessLayer.Split.Dtos.TypeSplitsDto SplitsAll)
		{
			try
			{
				if (IsConceptEnabled)
				{
					decimal pct = SplitsAll.SplitConcept.CashinPct;
					switch (TaxCustodyMode)
					{
					case TaxCustody.TaxCustodyMode.TaxOnSplit1:
					{
						if (IsChipsOperation)
						{
							decimal companyAChipsPct = SplitsAll.CompanyA.ChipsSalePct;
							decimal companyBChipsPct = SplitsAll.CompanyB.ChipsSalePct;
							SplitsConcept = companyAChipsPct * pct / 100m;
							SplitsAll.CompanyA.ChipsSalePct = companyAChipsPct - SplitsConcept;
							SplitsAll.CompanyB.ChipsSalePct = companyBChipsPct + SplitsConcept;
							break;
						}
						decimal companyACashinPct = SplitsAll.CompanyA.CashinPct;
						decimal companyBCashinPct = SplitsAll.CompanyB.CashinPct;
						SplitsConcept = companyACashinPct * pct / 100m;
						SplitsAll.CompanyA.CashinPct = companyACashinPct - SplitsConcept;
						SplitsAll.CompanyB.CashinPct = companyBCashinPct + SplitsConcept;
						break;
					}
					case TaxCustody.TaxCustodyMode.TaxOnDeposit:
						SplitsConcept = pct;
						break;
					}
				}
				return true;
			}
			catch (Exception exception)
			{
				Bralavia.Logger.Log.Exception(exception);
			}
			return false;
		}
	}
}
