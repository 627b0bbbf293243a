// ProfileFormBusinessLogic: the forms of the user profiles and their read permission
// (GUI_PROFILE_FORMS), and the users whose profile may read a form (GUI_USERS by GU_PROFILE_ID).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Logger;
using Bralavia.Permissions.Application.BusinessLayer.Dtos;
using Bralavia.Permissions.Application.BusinessLayer.ProfileForm.Interfaces;

namespace Bralavia.Permissions.Application.BusinessLayer.ProfileForm
{
  /// <summary>
  /// Every method runs its SQL on Trx.Connection inside Trx and catches nothing, so SQL and
  /// conversion errors reach the caller, which also owns the commit. An empty result comes back as
  /// an empty list, as false or as null.
  /// </summary>
  public class ProfileFormBusinessLogic : IProfileFormBusinessLogic
  {
    private readonly ILogger m_logger;

    // The collector form and its GUI, as GamingHallBL.isCollector asks them (GAMINGHALLCOLLECTOR_PROFILE, GUI 15)
    private const Int32 COLLECTOR_FORM_ID = 201;
    /// <summary>
    /// Used only by IsUsersCollector; FindUsersCollectors takes the GUI and form from its request,
    /// so it matches these only when the caller passes the same values.
    /// </summary>
    private const Int32 COLLECTOR_GUI_ID = 15;

    public ProfileFormBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // ProfileFormBusinessLogic

    /// <summary>
    /// Gives one ProfileFormDto per matching GUI_PROFILE_FORMS row, in the order the database
    /// returns them; when no row matches, the list is empty rather than null.
    /// </summary>
    public IList<ProfileFormDto> FindByGuiIdProfileId(FindByGuiIdProfileIdRequestDto Request, SqlTransaction Trx)
    {
      List<ProfileFormDto> _list;
      StringBuilder _sb;

      _list = new List<ProfileFormDto>();
      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   GPF_READ_PERM                 ");
      _sb.AppendLine("   FROM   GUI_PROFILE_FORMS             ");
      _sb.AppendLine("  WHERE   GPF_PROFILE_ID = @pProfileId  ");
      _sb.AppendLine("    AND   GPF_GUI_ID     = @pGuiId      ");
      _sb.AppendLine("    AND   GPF_FORM_ID    = @pFormId     ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pProfileId", SqlDbType.Int).Value = Request.ProfileId;
        // ENUM_GUI is sent as its Int32 value to compare with the integer GPF_GUI_ID.
        _cmd.Parameters.Add("@pGuiId", SqlDbType.Int).Value = (Int32)Request.GuiId;
        _cmd.Parameters.Add("@pFormId", SqlDbType.Int).Value = Request.FormId;
        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          while (_reader.Read())
          {
            // A NULL GPF_READ_PERM counts as no permission. UserId is not read from the database:
            // every row gets a copy of Request.UserId, which is null if it was never set.
            _list.Add(new ProfileFormDto
            {
              ReadPermission = !_reader.IsDBNull(0) && Convert.ToBoolean(_reader[0]),
              UserId = Request.UserId,
            });
          }
        }
      }

      return _list;
    } // FindByGuiIdProfileId

    /// <summary>
    /// A user appears once for each matching GUI_PROFILE_FORMS row of its profile, ordered by
    /// GU_USERNAME; profiles whose read permission is 0 or NULL are left out because the filter
    /// asks for 1.
    /// </summary>
    public IList<UserInfoDto> FindUsersCollectors(FindUsersCollectorsRequestDto Request, SqlTransaction Trx)
    {
      List<UserInfoDto> _list;
      StringBuilder _sb;

      _list = new List<UserInfoDto>();
      _sb = new StringBuilder();
      _sb.AppendLine(" SELECT   GU_USER_ID, GU_USERNAME, GU_FULL_NAME, GU_PROFILE_ID    ");
      _sb.AppendLine("   FROM   GUI_USERS                                              ");
      _sb.AppendLine("  INNER JOIN GUI_PROFILE_FORMS ON GPF_PROFILE_ID = GU_PROFILE_ID   ");
      _sb.AppendLine("  WHERE   GPF_GUI_ID    = @pGuiId                                ");
      _sb.AppendLine("    AND   GPF_FORM_ID   = @pFormId                               ");
      _sb.AppendLine("    AND   GPF_READ_PERM = 1                                      ");
      _sb.AppendLine("  ORDER BY GU_USERNAME                                           ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pGuiId", SqlDbType.Int).Value = (Int32)Request.GuiId;
        _cmd.Parameters.Add("@pFormId", SqlDbType.Int).Value = Request.FormId;
        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          while (_reader.Read())
          {
            // NULL names become empty strings and a NULL profile becomes 0, so UserName and
            // FullName are never null.
            _list.Add(new UserInfoDto
            {
              UserId = Convert.ToInt32(_reader[0]),
              UserName = _reader.IsDBNull(1) ? String.Empty : _reader.GetString(1),
              FullName = _reader.IsDBNull(2) ? String.Empty : _reader.GetString(2),
              ProfileId = _reader.IsDBNull(3) ? 0 : Convert.ToInt32(_reader[3]),
            });
          }
        }
      }

      return _list;
    } // FindUsersCollectors

    // True when the profile of the user may read the collector form
    public Boolean IsUsersCollector(Int32 UserId, SqlTransaction Trx)
    {
      StringBuilder _sb;
      Object _obj;

      _sb = new StringBuilder();
      // COUNT(*) returns one row even with no match, so an unknown user, or a user whose profile
      // lacks the form, counts 0 and gives false.
      _sb.AppendLine(" SELECT   COUNT(*)                                               ");
      _sb.AppendLine("   FROM   GUI_USERS                                              ");
      _sb.AppendLine("  INNER JOIN GUI_PROFILE_FORMS ON GPF_PROFILE_ID = GU_PROFILE_ID   ");
      _sb.AppendLine("  WHERE   GU_USER_ID    = @pUserId                               ");
      _sb.AppendLine("    AND   GPF_GUI_ID    = @pGuiId                                ");
      _sb.AppendLine("    AND   GPF_FORM_ID   = @pFormId                               ");
      _sb.AppendLine("    AND   GPF_READ_PERM = 1                                      ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        _cmd.Parameters.Add("@pUserId", SqlDbType.Int).Value = UserId;
        _cmd.Parameters.Add("@pGuiId", SqlDbType.Int).Value = COLLECTOR_GUI_ID;
        _cmd.Parameters.Add("@pFormId", SqlDbType.Int).Value = COLLECTOR_FORM_ID;

        _obj = _cmd.ExecuteScalar();
      }

      // Example: a profile with two matching rows counts 2 and gives true; the null and DBNull
      // checks guard the conversion.
      return _obj != null && _obj != DBNull.Value && Convert.ToInt32(_obj) > 0;
    } // IsUsersCollector

    // The user of an employee card (CARDS linked as CARD_TYPE_EMPLOYEE to GUI_USERS) read by a
    // dealer: ReadPermission while the user is not blocked (GU_BLOCK_REASON 0); null when the track
    // data is no employee card.
    public ProfileFormDto FindPermissionUserCardValidateDealer(String TrackData, SqlTransaction Trx)
    {
      StringBuilder _sb;

      _sb = new StringBuilder();
      // TOP 1 has no ORDER BY, so when more than one employee card has this track data, the
      // database decides which one is read.
      _sb.AppendLine(" SELECT   TOP 1 GU_USER_ID, GU_BLOCK_REASON                      ");
      _sb.AppendLine("   FROM   CARDS                                                  ");
      _sb.AppendLine("  INNER JOIN GUI_USERS ON GU_USER_ID = CA_LINKED_ID              ");
      _sb.AppendLine("  WHERE   CA_TRACKDATA   = @pTrackData                           ");
      _sb.AppendLine("    AND   CA_LINKED_TYPE = @pLinkedType                          ");

      using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
      {
        // The parameter is sized 50, so longer track data is cut to 50 characters before it is
        // compared.
        _cmd.Parameters.Add("@pTrackData", SqlDbType.NVarChar, 50).Value = TrackData;
        // Only cards linked as employees match, so a card of any other linked type gives null.
        _cmd.Parameters.Add("@pLinkedType", SqlDbType.Int).Value = (Int32)WELVOLIA.Common.WCP_CardTypes.CARD_TYPE_EMPLOYEE;

        using (SqlDataReader _reader = _cmd.ExecuteReader())
        {
          // No row means the track data is not a user's employee card, and the method returns null
          // rather than an empty DTO, so callers must check for null.
          if (!_reader.Read())
          {
            return null;
          }

          // Example: a GU_BLOCK_REASON of NULL or 0 gives ReadPermission true, and 3 gives false.
          // GU_USER_ID is read with GetInt32, so the column must be an int.
          return new ProfileFormDto()
          {
            UserId = _reader.GetInt32(0),
            ReadPermission = _reader.IsDBNull(1) || Convert.ToInt32(_reader.GetValue(1)) == 0,
          };
        }
      }
    } // FindPermissionUserCardValidateDealer
  } // ProfileFormBusinessLogic
}
