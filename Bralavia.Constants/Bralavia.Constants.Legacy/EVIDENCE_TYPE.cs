// Kind of withholding evidence document; numbered as in 005 CashierDocs.cs.
namespace Bralavia.Constants.Legacy
{
  public enum EVIDENCE_TYPE
  {
    NONE = 0,
    ESTATAL = 1,
    ESTATAL_YUCATAN = 2,
    ESTATAL_CAMPECHE = 3,
    FEDERAL_JALVOFEN = 4,
    COUNCIL = 5,
    EXCEL_INFORMATIVO = 6,
    STATE = 7,
    STATE_CA = 8,
    STATE_CO = 9,
    STATE_YU = 10,
    UNKNOWN = 11,
    FEDERAL = 99
  } // EVIDENCE_TYPE
}
