// Events a card reader plug-in reports.
namespace CardReader_Interface
{
  public enum TYPE_CARD_EVENT
  {
    CARD_EVENT_CARD_READ = 0
  } // TYPE_CARD_EVENT
}
