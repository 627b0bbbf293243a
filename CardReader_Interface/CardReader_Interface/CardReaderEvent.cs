// Callback a card reader plug-in raises for each reader event, with the card data read.
using System;

namespace CardReader_Interface
{
  public delegate void CardReaderEvent(TYPE_CARD_EVENT EventCode, String CardData, String CardData2);
}
