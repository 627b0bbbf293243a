// ENUM_TSV_PACKET: the kind of software package a client asks the TSV/FTP version service for (its number goes to the native FTP call as the terminal type).
namespace Bralavia.Constants.Legacy
{
  public enum ENUM_TSV_PACKET
  {
    TSV_PACKET_NOT_SET = -1,
    TYPE_MACHINEMONITOR = 0,
    BIGINCREMENT = 1,
    SMIB_CONFIG = 2
  } // ENUM_TSV_PACKET
}
