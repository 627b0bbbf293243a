/*
 * Lists the catalog items of one catalog system type from CATALOG_ITEMS joined to their CATALOGS
 * row, inside the caller's transaction, sorted by item name. GetCatalogItems builds the SQL text
 * from its two flags, binds both parameters every time and turns each row into a CatalogItemDto. A
 * SQL error is logged and returned as Success false with the exception message.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Catalogs.Application.BusinessLayer.Catalogs.Dtos;
using Bralavia.Constants.Legacy;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;

namespace Bralavia.Catalogs.Application.BusinessLayer.Catalogs
{
  // Reads catalog items (CATALOGS, CATALOG_ITEMS) inside the caller's transaction.
  public class CatalogBusinessLogic
  {
    private readonly ILogger m_logger;

    public CatalogBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CatalogBusinessLogic

    // The items of the catalogs of a system type; FilterByCatalog keeps the one catalog CatalogId,
    // OnlyEnabled keeps the enabled items.
    public ResponseDto<IList<CatalogItemDto>> GetCatalogItems(CatalogSystemType SystemType, Int64 CatalogId, Boolean FilterByCatalog, Boolean OnlyEnabled, SqlTransaction Trx)
    {
      ResponseDto<IList<CatalogItemDto>> _response;
      List<CatalogItemDto> _items;
      StringBuilder _sb;

      _response = new ResponseDto<IList<CatalogItemDto>>();
      _items = new List<CatalogItemDto>();

      try
      {
        _sb = new StringBuilder();
        _sb.AppendLine(" SELECT   CAI_CATALOG_ID                                ");
        _sb.AppendLine("        , CAI_CATALOG_ITEM_ID                           ");
        _sb.AppendLine("        , CAI_NAME                                      ");
        _sb.AppendLine("        , CAI_ENABLED                                   ");
        _sb.AppendLine("   FROM   CATALOG_ITEMS                                 ");
        _sb.AppendLine("  INNER   JOIN CATALOGS ON CAT_ID = CAI_CATALOG_ID      ");
        _sb.AppendLine("  WHERE   CAT_SYSTEM_TYPE = @pSystemType                ");
        // Example: FilterByCatalog false and OnlyEnabled true give WHERE CAT_SYSTEM_TYPE =
        // @pSystemType AND CAI_ENABLED = 1, which lists the enabled items of every catalog of that
        // type.
        if (FilterByCatalog)
        {
          _sb.AppendLine("    AND   CAI_CATALOG_ID = @pCatalogId                  ");
        }
        if (OnlyEnabled)
        {
          _sb.AppendLine("    AND   CAI_ENABLED = 1                               ");
        }
        _sb.AppendLine("  ORDER   BY CAI_NAME                                   ");

        using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), Trx.Connection, Trx))
        {
          // The enum is cast to Int16 to match the SmallInt parameter type.
          _cmd.Parameters.Add("@pSystemType", SqlDbType.SmallInt).Value = (Int16)SystemType;
          // Bound even when FilterByCatalog is false; the text then does not name the parameter
          // and its value has no effect.
          _cmd.Parameters.Add("@pCatalogId", SqlDbType.Int).Value = CatalogId;

          using (SqlDataReader _reader = _cmd.ExecuteReader())
          {
            while (_reader.Read())
            {
              _items.Add(new CatalogItemDto
              {
                CatalogId = Convert.ToInt32(_reader[0]),
                CatalogItemId = Convert.ToInt32(_reader[1]),
                Name = _reader.IsDBNull(2) ? String.Empty : _reader.GetString(2),
                Enabled = !_reader.IsDBNull(3) && Convert.ToBoolean(_reader[3])
              });
            }
          }
        }

        // Set only after the whole reader is read; on error the catch leaves DataOut unset instead
        // of returning a partial list.
        _response.DataOut = _items;
        _response.Success = true;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Success = false;
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetCatalogItems
  } // CatalogBusinessLogic
}
