/*
 * Supplies the SELECT texts for reading sounds by hash, by ID, or all at once. Each query skips
 * rows flagged as deleted, and a NULL flag counts as not deleted. The CONST_ ordinals give the
 * column positions that all three queries return, so readers can index rows by number.
 */
using System.Text;
using WELVOLIA.Common.Sounds.SoundRepository.Queries.Interfaces;

namespace WELVOLIA.Common.Sounds.SoundRepository.Queries
{
  public class SoundSelectQueryString : ISoundSelectQueryString
  {
    /// <summary>
    /// Positions in the SELECT lists below, which put SOUND_DATA before SOUND_HASH and the length
    /// last, unlike the insert's column order.
    /// </summary>
    public const int CONST_SOUND_ID = 0;
    public const int CONST_SOUND_NAME = 1;
    public const int CONST_SOUND_EXTENSION = 2;
    public const int CONST_SOUND_DATA = 3;
    public const int CONST_SOUND_HASH = 4;
    public const int CONST_SOUND_LENGTH = 5;

    public string SelectQueryByHashId()
    {
      StringBuilder sqlSelectQuery = new StringBuilder();

      sqlSelectQuery.AppendLine("  SELECT  SOUND_ID                      ");
      sqlSelectQuery.AppendLine("        , SOUND_NAME                    ");
      sqlSelectQuery.AppendLine("        , SOUND_EXTENSION               ");
      sqlSelectQuery.AppendLine("        , SOUND_DATA                    ");
      sqlSelectQuery.AppendLine("        , SOUND_HASH                    ");
      sqlSelectQuery.AppendLine("        , SOUND_LENGTH_MSEC             ");
      sqlSelectQuery.AppendLine("    FROM  SOUNDS                        ");
      // Every non-deleted row with that hash is returned, so a reader gets several rows if the
      // same hash was stored more than once.
      sqlSelectQuery.AppendLine("   WHERE  SOUND_HASH = @pSoundHash      ");
      sqlSelectQuery.AppendLine("     AND  ISNULL(SOUND_DELETED, 0) = 0  ");

      return sqlSelectQuery.ToString();
    }

    public string SelectQueryById()
    {
      StringBuilder sqlSelectQuery = new StringBuilder();

      sqlSelectQuery.AppendLine("  SELECT  SOUND_ID                      ");
      sqlSelectQuery.AppendLine("        , SOUND_NAME                    ");
      sqlSelectQuery.AppendLine("        , SOUND_EXTENSION               ");
      sqlSelectQuery.AppendLine("        , SOUND_DATA                    ");
      sqlSelectQuery.AppendLine("        , SOUND_HASH                    ");
      sqlSelectQuery.AppendLine("        , SOUND_LENGTH_MSEC             ");
      sqlSelectQuery.AppendLine("    FROM  SOUNDS                        ");
      sqlSelectQuery.AppendLine("   WHERE  SOUND_ID = @pSoundId          ");
      sqlSelectQuery.AppendLine("     AND  ISNULL(SOUND_DELETED, 0) = 0  ");

      return sqlSelectQuery.ToString();
    }

    public string SelectQueryAllItems()
    {
      // Keeps the same ordinal layout but returns '' for name and extension and NULL for hash,
      // while the real SOUND_DATA still comes at CONST_SOUND_DATA.
      StringBuilder sqlSelectQuery = new StringBuilder();

      sqlSelectQuery.AppendLine("  SELECT  SOUND_ID                      ");
      // This empty column at CONST_SOUND_NAME is also named SOUND_DATA, so these rows have to be
      // read by ordinal, not by column name.
      sqlSelectQuery.AppendLine("        , '' AS SOUND_DATA              ");
      sqlSelectQuery.AppendLine("        , '' AS SOUND_EXTENSION         ");
      sqlSelectQuery.AppendLine("        , SOUND_DATA                    ");
      sqlSelectQuery.AppendLine("        , NULL AS SOUND_HASH            ");
      sqlSelectQuery.AppendLine("        , SOUND_LENGTH_MSEC             ");
      sqlSelectQuery.AppendLine("    FROM  SOUNDS                        ");
      sqlSelectQuery.AppendLine("   WHERE  ISNULL(SOUND_DELETED, 0) = 0  ");

      return sqlSelectQuery.ToString();
    }
  }
}
