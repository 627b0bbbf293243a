namespace WELVOLIA.Common.TITO
{
  // HandPayType: the handpay kinds (HANDPAYS.HP_TYPE, compared with HANDPAY_TYPE numbers) that give a tax back or save it
  public enum HandPayType
  {
    MANUAL_TAX_DEVOLUTION = 1020,
    MANUAL_TAX_SAVINGS = 1021,
    SPECIAL_PROGRESSIVE_TAX_DEVOLUTION = 1022
  } // HandPayType
}
