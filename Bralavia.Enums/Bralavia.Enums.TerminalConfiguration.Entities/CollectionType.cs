// CollectionType: how a terminal's money is collected (TERMINALS.TE_COLLECTION_TYPE).
namespace Bralavia.Enums.TerminalConfiguration.Entities
{
  public enum CollectionType
  {
    COLLECT_BILLS_AND_COINS = 0,
    COLLECTION_HARCODED_DENOMINATION = 1,
    COLLECTION_BY_BILL_TITO_TICKET_QUANTITY = 2,
    COLLECTION_BY_BILL_HARCODED_DENOMINATION_TITO_TICKET_QUANTITY = 3,
    DECLARED_PRE_COLLECTION = 4,
    DECLARED_POST_COLLECTION = 5,
  } // CollectionType
}
