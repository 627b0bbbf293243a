/*
 * Holds a bank card's type and scope; Initialize sets both fields in one call.
 */
namespace WELVOLIA.Common.PinPad
{
  public struct bank_card
  {
    public CARD_TYPE             card_type;
    public CARD_SCOPE            card_scope;

    public void Initialize(CARD_TYPE Card_type, CARD_SCOPE Card_scope)
    {
      this.card_type = Card_type;
      this.card_scope = Card_scope;
    }
    
  } // bank_card
}
