// The code writes "Legacy.ENUM_CARDDATA_FIELD", "Legacy.PLAYER_DATA_TO_CHECK", ... with only "using Bralavia.Constants;"
// (RequiredData.cs, Cashier.cs, HotSeat.cs, ...); this alias makes that name the namespace
// Bralavia.Constants.Legacy everywhere.
global using Legacy = Bralavia.Constants.Legacy;
