/*
 * Supplies the SQL text that soft-deletes one sound. The row stays in SOUNDS with SOUND_DELETED
 * set to 1 and its data and hash cleared, which hides it from the select queries' SOUND_DELETED
 * tests. The caller binds @pSoundId.
 */
using System.Text;
using WELVOLIA.Common.Sounds.SoundRepository.Queries.Interfaces;

namespace WELVOLIA.Common.Sounds.SoundRepository.Queries
{
  public class SoundDeleteQueryString : ISoundDeleteQueryString
  {
    public string DeleteQuery()
    {
      StringBuilder sqlDeleteQuery = new StringBuilder();

      sqlDeleteQuery.AppendLine("UPDATE  SOUNDS                    ");
      sqlDeleteQuery.AppendLine("   SET  SOUND_DELETED = 1         ");
      sqlDeleteQuery.AppendLine("      , SOUND_DATA    = NULL      ");
      sqlDeleteQuery.AppendLine("      , SOUND_HASH    = NULL      ");
      sqlDeleteQuery.AppendLine(" WHERE  SOUND_ID      = @pSoundId ");

      return sqlDeleteQuery.ToString();
    }
  }
}
