// CASHIER_MOVEMENT stands once, in Bralavia.Enums; some WELVOLIA.Common files name it without a using, so this alias reaches every file.
global using CASHIER_MOVEMENT = Bralavia.Enums.CASHIER_MOVEMENT;
