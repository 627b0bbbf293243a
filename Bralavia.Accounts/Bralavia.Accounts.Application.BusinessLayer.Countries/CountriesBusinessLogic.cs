// CountriesBusinessLogic: the countries the holder data names, read from COUNTRIES in the current
// language (Resource.LanguageId) and kept in a cache by country id.
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SqlClient;
using System.Text;
using Bralavia.Accounts.Application.BusinessLayer.Countries.Dtos;
using Bralavia.Accounts.Application.BusinessLayer.Countries.Interfaces;
using Bralavia.Database;
using Bralavia.Domain.BusinessLayer.Dtos;
using Bralavia.Logger;
using WELVOLIA.Common;

namespace Bralavia.Accounts.Application.BusinessLayer.Countries
{
  public class CountriesBusinessLogic : ICountriesBusinessLogic
  {
    private static readonly Dictionary<Int32, CountryInfoDto> m_cache = new Dictionary<Int32, CountryInfoDto>();
    private static readonly Object m_lock = new Object();

    private readonly ILogger m_logger;

    public CountriesBusinessLogic(ILogger Logger)
    {
      m_logger = Logger;
    } // CountriesBusinessLogic

    public ResponseDto<CountryInfoDto> GetCountryInfoCache(Int32 CountryId)
    {
      ResponseDto<CountryInfoDto> _response;
      CountryInfoDto _country;
      StringBuilder _sb;

      _response = new ResponseDto<CountryInfoDto>();
      lock (m_lock)
      {
        if (m_cache.TryGetValue(CountryId, out _country))
        {
          _response.Success = true;
          _response.DataOut = _country;

          return _response;
        }
      }

      _sb = new StringBuilder();
      _sb.AppendLine("SELECT   CO_NAME                          ");
      _sb.AppendLine("       , CO_ISO2                          ");
      _sb.AppendLine("       , CO_ADJECTIVE                     ");
      _sb.AppendLine("  FROM   COUNTRIES                        ");
      _sb.AppendLine(" WHERE   CO_COUNTRY_ID  = @pCountryId     ");
      _sb.AppendLine("   AND   CO_LANGUAGE_ID = @pLanguageId    ");

      try
      {
        using (DB_TRX _db_trx = new DB_TRX())
        {
          using (SqlCommand _cmd = new SqlCommand(_sb.ToString(), _db_trx.SqlTransaction.Connection, _db_trx.SqlTransaction))
          {
            _cmd.Parameters.Add("@pCountryId", SqlDbType.Int).Value = CountryId;
            _cmd.Parameters.Add("@pLanguageId", SqlDbType.Int).Value = Resource.LanguageId;
            using (SqlDataReader _reader = _cmd.ExecuteReader())
            {
              if (!_reader.Read())
              {
                _response.Message = String.Format("Country {0} not found.", CountryId);

                return _response;
              }
              _country = new CountryInfoDto
              {
                Name = _reader.IsDBNull(0) ? String.Empty : _reader.GetString(0),
                Iso2 = _reader.IsDBNull(1) ? String.Empty : _reader.GetString(1),
                Adjective = _reader.IsDBNull(2) ? String.Empty : _reader.GetString(2),
              };
            }
          }
        }
        lock (m_lock)
        {
          m_cache[CountryId] = _country;
        }
        _response.Success = true;
        _response.DataOut = _country;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
        _response.Message = _ex.Message;
      }

      return _response;
    } // GetCountryInfoCache
  } // CountriesBusinessLogic
}
