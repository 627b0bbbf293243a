using System;

namespace Bralavia.Taxes.Application.BusinessLayer.Split.Dtos
{
  // The split of cashier amounts between company A, company B and the split concept, with the voucher texts.
  public class TypeSplitsDto
  {
    public Boolean EnabledB { get; set; }
    public TypeSplitElementDto CompanyA { get; set; }
    public TypeSplitElementDto CompanyB { get; set; }
    public TypeSplitElementDto SplitConcept { get; set; }
    public Boolean PrizeCoupon { get; set; }
    public String PrizeCouponText { get; set; }
    public Boolean HidePromo { get; set; }
    public String TextPromo { get; set; }
    public Boolean PromoAndCoupon { get; set; }
    public String TextPromoAndCoupon { get; set; }

    public TypeSplitsDto()
    {
      CompanyA = new TypeSplitElementDto();
      CompanyB = new TypeSplitElementDto();
      SplitConcept = new TypeSplitElementDto();
    } // TypeSplitsDto
  } // TypeSplitsDto
}
