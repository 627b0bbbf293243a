// BarredList: the barred list (BLACKLIST_FILE_IMPORTED) asked whether an account's holder is in
// it, by the holder's documents; used without reception (CardData.IsBarredListed).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Database;
using Bralavia.Logger;
using Bralavia.Accounts.Application.BusinessLayer.Dtos;
using Bralavia.Accounts.Application.BusinessLayer.CardData.Dtos;
using WELVOLIA.Common;

namespace Bralavia.BlackList.Application.BusinessLayer.BarredListService
{
  public class BarredList
  {
    private static readonly BarredList m_instance = new BarredList();

    public static BarredList Instance
    {
      get { return m_instance; }
    }

    private BarredList()
    {
    }

    /// <summary>
    /// True when an active entry of the barred list has one of the holder's documents.
    /// </summary>
    public Boolean IsIncluded(CardDataDto Card, AccountsDelegatesDto AccountsDelegates)
    {
      return BarredListInfo(Card, AccountsDelegates) != null;
    } // IsIncluded

    /// <summary>
    /// The first active entry that has one of the holder's documents (same type and number), or
    /// null; documents come from AccountData_GetAllHolderDocuments.
    /// </summary>
    public BarredListItem BarredListInfo(CardDataDto Card, AccountsDelegatesDto AccountsDelegates)
    {
      Dictionary<Int32, String> _documents;

      if (Card == null || AccountsDelegates == null || AccountsDelegates.AccountData_GetAllHolderDocuments == null)
      {
        return null;
      }

      _documents = AccountsDelegates.AccountData_GetAllHolderDocuments(Card.PlayerTracking ?? new PlayerTrackingDataDto() { AccountId = Card.AccountId });

      foreach (KeyValuePair<Int32, String> _document in _documents)
      {
        foreach (Int64 _barred_id in GetBarredIdsByDocument(_document.Key, _document.Value))
        {
          BarredListItem _item = new BarredListItem(_barred_id);

          if (_item.CompareElement(_document.Key, _document.Value))
          {
            return _item;
          }
        }
      }

      return null;
    } // BarredListInfo

    private static List<Int64> GetBarredIdsByDocument(Int32 DocumentType, String Document)
    {
      List<Int64> _ids;
      StringBuilder _sb;

      _ids = new List<Int64>();
      if (String.IsNullOrEmpty(Document))
      {
        return _ids;
      }

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   BLKF_ID ");
      _sb.AppendLine("  FROM   BLACKLIST_FILE_IMPORTED ");
      _sb.AppendLine(" WHERE   BLKF_DOCUMENT_TYPE = @pDocumentType ");
      _sb.AppendLine("   AND   dbo.DecryptDocumentNumber(NULL, BLKF_DOCUMENT_TYPE, BLKF_DOCUMENT) = @pDocument ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pDocumentType", SqlDbType.Int).Value = DocumentType;
            _cmd.Parameters.Add("@pDocument", SqlDbType.NVarChar).Value = Document;

            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              while (_reader.Read())
              {
                _ids.Add(_reader.GetInt64(0));
              }
            }
          }
        }
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _ids;
    } // GetBarredIdsByDocument
  } // BarredList
}
