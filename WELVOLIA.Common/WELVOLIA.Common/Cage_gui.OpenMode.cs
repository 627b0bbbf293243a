// Cage_gui.OPEN_MODE and Cage_gui.TYPE_NEW_COLLECTION: the mode a cage movement screen opens in and a
// money collection being entered, as 006 Cage_gui.6.cs declares them (that file stays out, see cashier.props).
namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using PartialCollectionType = Bralavia.Constants.Legacy.FileCollection.PartialCollectionType;
  using TYPE_MONEY_COLLECTION_DETAILS = global::NEW_COLLECTION.TYPE_MONEY_COLLECTION_DETAILS;

  public partial class Cage_gui
  {
    enum OPEN_MODE
    {
      NEW_MOVEMENT = 0,
      CANCEL_MOVEMENT = 1,
      RECOLECT_MOVEMENT = 2,
      VIEW_MOVEMENT = 3,
      OPEN_CAGE = 5,
      CLOSE_CAGE = 6,
      COUNT_CAGE = 7,
      CLOSE_VIRTUAL = 8,
      RECOLECT_FROM_PROMOBOX_OR_ACCEPTOR = 9,
      CANCEL_MOVEMENT_FROM_PROMOBOX_OR_ACCEPTOR = 10,
      RECOLECT_MASSIVE = 11,
      TEMPLATE_MAINTENANCE = 12,
      CANCEL_MOVEMENT_FROM_GAMINGTABLES = 13,
      // Not in Cage_gui.6.cs; NEW_COLLECTION_GUI.cage.cs names it (next in order).
      RECOLECT_ALL = 14,
    } // OPEN_MODE

    public struct TYPE_NEW_COLLECTION
    {
      public Int64 user_id;
      public Int32 user_insertion_id;
      public Boolean balanced;
      public Int64 stacker_id;
      public String floor_id;
      public Int64 money_collection_id;
      public TITO_MONEY_COLLECTION_STATUS status;
      public Int32 terminal_id;
      public DateTime insertion_date;
      public DateTime extraction_date;
      public DateTime collection_date;
      public String notes;
      public Boolean is_coin_collection_enabled;
      public DateTime working_day;
      public String terminal_name;
      public String user_name;
      public Int32 real_ticket_count;
      public Decimal real_ticket_sum;
      public Int32 real_bills_count;
      public Decimal real_bills_sum;
      public Decimal real_redeem_ticket_amount;
      public Int32 real_redeem_ticket_count;
      public Decimal real_promo_redeem_ticket_amount;
      public Int32 real_promo_redeem_ticket_count;
      public Decimal real_non_redeem_ticket_amount;
      public Int32 real_non_redeem_ticket_count;
      public Int32 theoretical_bills_count;
      public Decimal theoretical_bills_sum;
      public Int32 theoretical_ticket_count;
      public Decimal theoretical_ticket_sum;
      public List<TYPE_MONEY_COLLECTION_DETAILS> collection_details;
      public Boolean already_collected;
      public String alarm_message;
      public String note_counter_events;
      public Decimal real_coins_collection_amount;
      public PartialCollectionType partial_type;
    } // TYPE_NEW_COLLECTION
  } // Cage_gui
}
