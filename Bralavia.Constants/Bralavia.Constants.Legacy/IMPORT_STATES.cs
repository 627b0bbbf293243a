// IMPORT_STATES: the state an import (account points, EGMs) reports in its progress events.
namespace Bralavia.Constants.Legacy
{
  public enum IMPORT_STATES
  {
    CREATING_MOVEMENTS = 0,
    ENDED = 1,
    END_PROCESSING = 2,
    Imported = 3,
    Inserting = 4,
    PROCESSING = 5,
    PROCESSING_FINISHED = 6,
    STATE_1 = 7,
    STATE_INSERT_IMPORT = 8,
    STATE_INSERT_IMPORT_FINISHED = 9,
    STATE_READ = 10,
    STATE_READ_FINISHED = 11,
    Validated = 12,
    Validated_Ended = 13
  } // IMPORT_STATES
}
