/*
 * Supplies the SQL batch that adds one sound row and reports its new key. The caller binds the
 * five values plus @pSoundId, which must be an output parameter for the new ID to come back.
 */
using System.Text;
using WELVOLIA.Common.Sounds.SoundRepository.Queries.Interfaces;

namespace WELVOLIA.Common.Sounds.SoundRepository.Queries
{
  public class SoundInsertQueryString : ISoundInsertQueryString
  {
    public string InsertSoundQuery()
    {
      StringBuilder sqlInsertClause = new StringBuilder();

      sqlInsertClause.AppendLine(" INSERT INTO  SOUNDS              ");
      sqlInsertClause.AppendLine("          (   SOUND_NAME          ");
      sqlInsertClause.AppendLine("            , SOUND_EXTENSION     ");
      sqlInsertClause.AppendLine("            , SOUND_LENGTH_MSEC   ");
      sqlInsertClause.AppendLine("            , SOUND_DATA          ");
      sqlInsertClause.AppendLine("            , SOUND_HASH)         ");
      sqlInsertClause.AppendLine("      VALUES                      ");
      sqlInsertClause.AppendLine("         (    @pSoundName         ");
      sqlInsertClause.AppendLine("            , @pSoundExtension    ");
      sqlInsertClause.AppendLine("            , @pSoundLengthMsec   ");
      sqlInsertClause.AppendLine("            , @pSoundData         ");
      sqlInsertClause.AppendLine("            , @pSoundHash)        ");
      // SCOPE_IDENTITY gives the identity created by this batch's insert, not one created by a
      // trigger, and writes it into @pSoundId.
      sqlInsertClause.AppendLine("SET @pSoundId = SCOPE_IDENTITY()  ");

      return sqlInsertClause.ToString();
    }
  }
}
