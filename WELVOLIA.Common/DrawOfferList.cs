/*
 * Keeps a list of draw offers, each a ratio N/M limited to a specific day or a weekday set, an
 * hour range, a source, a level-tier mask and an optional gender, in a DataTable inside a DataSet
 * so the list can round-trip through XML. AddOffer builds each row and a composite key, and the
 * key keeps duplicates out. GetFactor checks the offers for each whole hour of a time span and
 * returns the highest ratio that applies to an account, or 1 when none does. The constructor must
 * run Init before any other member touches the table.
 */
using System;
using System.Data;
using Bralavia.Constants.Legacy.Draws;
using Bralavia.Logger;

namespace WELVOLIA.Common
{
  public class DrawOfferList
  {
    /// <summary>
    /// Table of offers keyed on the Key column, also reached through m_ds for XML.
    /// </summary>
    DataTable m_offer;
    DataSet m_ds;

    public DrawOfferList()
    {
      Init();
    }

    public String AddOffer(Int32 N,
                                  Int32 M,
                                  DrawGenderFilter GenderFilter,
                                  Int32 Weekday,
                                  DateTime Day,
                                  Int32 TimeFrom,
                                  Int32 TimeTo,
                                  DRAW_OFFER_SOURCE Source,
                                  Int32 LevelTierMask)
    {
      DataRow _new_draw;
      String _key;
      _key = String.Empty;

      try
      {
        _new_draw = m_offer.NewRow();
        _new_draw["N"] = N;
        _new_draw["M"] = M;
        _new_draw["GenderFilter"] = GenderFilter;
        _new_draw["Weekday"] = Weekday;
        _new_draw["Day"] = Day.ToString("yyyy-MM-dd");
        _new_draw["TimeFrom"] = TimeFrom;
        _new_draw["TimeTo"] = TimeTo;
        _new_draw["Source"] = Source;
        _new_draw["LevelTierMask"] = LevelTierMask;

        // A Weekday of 0 marks a single-day offer, so the date forms the key prefix; for example
        // Weekday 6, TimeFrom 9, TimeTo 17 starts the key with "006-09-17-", followed by the
        // source number and the mask.
        if (Weekday == 0)
        {
          _key += Day.ToString("yyyyMMdd");
        }
        else
        {
          _key += Weekday.ToString("000");
        }

        _key += "-" + TimeFrom.ToString("00") + "-" + TimeTo.ToString("00") + "-" + (Int32) Source + "-" + LevelTierMask;

        // Offers for ALL genders leave the gender off the key, so a gender-limited offer with the
        // same other fields gets a different key.
        if (GenderFilter != DrawGenderFilter.ALL)
        {
          _key += "-" + (Int32) GenderFilter;
        }

        _new_draw["Key"] = _key;

        // Avoid duplicated keys.
        if (SeekOffer(_key) != null)
        {
          return null;
        }

        // The key is already stored in the row, so the primary key on Key would also reject a
        // duplicate here.
        m_offer.Rows.Add(_new_draw);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return _key;
    } // AddOffer

    public void RemoveOffer(String Key)
    {
      DataRow _dr;

      _dr = SeekOffer(Key);
      if (_dr != null)
      {
        // Delete only marks the row, and reading Key from a deleted row throws, so SeekOffer would
        // fail on it until AcceptChanges physically removes the row.
        _dr.Delete();
        // Accept changes to avoid duplicate keys.
        m_offer.AcceptChanges();
      }
    } // RemoveOffer

    public DrawOffer GetOffer(Int32 Index)
    {
      DataRow _dr;
      DrawOffer _off;

      try
      {
        // An out-of-range index gives null instead of throwing.
        if (Index >= m_offer.Rows.Count || Index < 0)
        {
          return null;
        }

        _dr = m_offer.Rows[Index];

        _off = new DrawOffer();

        _off.m_key = (String) _dr["Key"];
        _off.m_n = (Int32) _dr["N"];
        _off.m_m = (Int32) _dr["M"];
        _off.m_gender_filter = (DrawGenderFilter) _dr["GenderFilter"];
        _off.m_weekday = (Int32) _dr["Weekday"];
        _off.m_day = DateTimeParse((String) _dr["Day"]);
        _off.m_time_from = (Int32) _dr["TimeFrom"];
        _off.m_time_to = (Int32) _dr["TimeTo"];
        // LevelTierMask is the only nullable value column; when it is null the field keeps its
        // default.
        if (!_dr.IsNull("LevelTierMask"))
        {
        _off.m_level_tier_mask = (Int32)_dr["LevelTierMask"];
        }
        _off.m_offer_source = (DRAW_OFFER_SOURCE) _dr["Source"];


        return _off;
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      return null;
    } // GetOffer

    public bool ExistGenderOffers(DrawGenderFilter GenderFilter)
    {
      foreach (DataRow _dr in m_offer.Rows)
      {
        // Matches the exact filter only, so asking for MEN does not count offers stored as ALL.
        if ((DrawGenderFilter) _dr["GenderFilter"] == GenderFilter)
        {
          return true;
        }
      }
      
      return false;
    } // ExistGenderOffers

    public Int32 Count
    {
      get { return m_offer.Rows.Count; }
    } // Count

    public String ToXml()
    {
      // An empty list serialises to null, which FromXml treats as clearing the list.
      if (m_offer.Rows.Count == 0)
      {
        return null;
      }

      return Misc.DataSetToXml(m_ds, XmlWriteMode.IgnoreSchema);
    } // ToXml

    public void FromXml(String Xml)
    {
      // Clears first so a null input leaves an empty list rather than the old offers.
      m_offer.Clear();

      if (Xml == null)
      {
        return;
      }

      Misc.DataSetFromXml(m_ds, Xml, XmlReadMode.IgnoreSchema);
    } // FromXml

    private void Init()
    {
      DrawGenderFilter _default_01;
      DRAW_OFFER_SOURCE _default_02;
      DataColumn _dc;

      _default_01 = DrawGenderFilter.ALL;
      _default_02 = DRAW_OFFER_SOURCE.NONE;

      m_ds = new DataSet("DrawOfferList");
      m_offer = new DataTable("DrawOffer");

      m_offer.Columns.Add("Key", Type.GetType("System.String"));
      m_offer.Columns.Add("N", Type.GetType("System.Int32"));
      m_offer.Columns.Add("M", Type.GetType("System.Int32"));
      // GenderFilter and Source reject null and default to ALL and NONE, so GetFactor can cast
      // them without null checks.
      _dc = m_offer.Columns.Add("GenderFilter", _default_01.GetType());
      _dc.DefaultValue = DrawGenderFilter.ALL;
      _dc.AllowDBNull = false;
      m_offer.Columns.Add("Weekday", Type.GetType("System.Int32"));
      m_offer.Columns.Add("Day", Type.GetType("System.String"));
      m_offer.Columns.Add("TimeFrom", Type.GetType("System.Int32"));
      m_offer.Columns.Add("TimeTo", Type.GetType("System.Int32"));
      m_offer.Columns.Add("LevelTierMask", Type.GetType("System.Int32"));
      _dc = m_offer.Columns.Add("Source", _default_02.GetType());
      _dc.DefaultValue = DRAW_OFFER_SOURCE.NONE;
      _dc.AllowDBNull = false;

      m_offer.PrimaryKey = new DataColumn[] {m_offer.Columns["Key"]};

      m_ds.Tables.Add(m_offer);
    } // Init

    private DataRow SeekOffer(String Key)
    {
      // Linear scan with an ordinal, case-sensitive compare; a null Key throws here.
      foreach (DataRow _dr in m_offer.Rows)
      {
        if (Key.Equals((String) _dr["Key"]))
        {
          return _dr;
        }
      }

      return null;
    } // SeekOffer

    public decimal GetFactor(int AccountGender, DateTime Start, DateTime End, DRAW_OFFER_SOURCE OfferSource, int AccountLevelTier)
    {
      decimal _factor;
      DateTime _start;
      DateTime _end;

      // Both ends are truncated to the hour, so Start 10:30 and End 12:10 check hours 10, 11 and
      // 12.
      _start = new DateTime(Start.Year, Start.Month, Start.Day, Start.Hour, 0, 0);
      _end = new DateTime(End.Year, End.Month, End.Day, End.Hour, 0, 0);

      // Starts below any ratio the hourly check gives, so the first hour always replaces it.
      _factor = -1;

      for (DateTime _day = _start; _day <= _end; _day = _day.AddHours(1))
      {
        _factor = Math.Max(_factor, GetFactor(AccountGender, AccountLevelTier, _day, OfferSource));
      }

      // Still negative only when the loop never ran, as when End is earlier than Start, and then
      // the neutral factor 1 is returned.
      if (_factor < 0)
      {
        _factor = 1;
      }

      return _factor;
    } // GetFactor

    private decimal GetFactor(Int32 AccountGender, Int32 AccountLevelTier, DateTime DateTime, DRAW_OFFER_SOURCE OfferSource)
    {
      Int32 _weekday;
      Int32 _offer_weekday;
      Int32 _time_from;
      Int32 _time_to;
      Int32 _n;
      Int32 _m;
      decimal _factor;
      decimal _factor_day;
      DateTime _offer_day;
      DateTime _business_day;
      DRAW_OFFER_SOURCE _source;
      Int32 _level_tier_mask;

      _source = DRAW_OFFER_SOURCE.NONE;

      _factor = 1;
      _factor_day = 1;
      bool _range = false;

      // Offers are matched against the business day from Opening, not the calendar date of the
      // hour.
      _business_day = WELVOLIA.CommonA.Misc.Opening(DateTime);
      _business_day = _business_day.Date;

      // Sunday gives bit 1 and Saturday bit 64, so an offer Weekday of 65 covers both days.
      _weekday = 1 << (Int32) _business_day.DayOfWeek;

      try
      {
        foreach (DataRow _dr in m_offer.Rows)
        {
          _source = (DRAW_OFFER_SOURCE) _dr["source"];
          // An OfferSource of 999 matches rows of every source.
          if (OfferSource == _source || (int)OfferSource == 999)
          {
            _offer_weekday = (Int32)_dr["Weekday"];
            _time_from = (Int32)_dr["TimeFrom"];
            _time_to = (Int32)_dr["TimeTo"];
            _n = (Int32)_dr["N"];
            _m = (Int32)_dr["M"];
            // A null mask is passed to IsLevelAllowed as 0.
            _level_tier_mask = 0;
            if (!_dr.IsNull("LevelTierMask"))
            {
              _level_tier_mask = (Int32)_dr["LevelTierMask"];
            }

            if (!WELVOLIA.CommonA.Misc.IsLevelAllowed(AccountLevelTier, _level_tier_mask))
            {
              continue;
            }

            switch ((DrawGenderFilter)_dr["GenderFilter"])
            {
              case DrawGenderFilter.MEN:
                if (AccountGender != 1)
                {
                  // Inside the switch, continue skips to the next offer row.
                  continue;
                }
                break;

              case DrawGenderFilter.WOMEN:
                if (AccountGender != 2)
                {
                  continue;
                }
                break;

              case DrawGenderFilter.ALL:
                break;
            }

            if (_offer_weekday == 0)
            {
              _offer_day = DateTimeParse((String)_dr["Day"]);

              if (_business_day == _offer_day && ScheduleDay.IsTimeInRange(DateTime.TimeOfDay, _time_from, _time_to))
              {
                // Single-day matches go to their own factor, which takes precedence at the return
                // over any weekday match; when several rows match, the last one wins. For example
                // N 2 and M 1 give 2, and M 0 gives 0.
                _factor_day = (_m == 0 ? 0 : (decimal)_n / (decimal)_m);
                _range = true;
              }
            }
            else
            {
              if (((_weekday & _offer_weekday) == _weekday &&
                    ScheduleDay.IsTimeInRange(DateTime.TimeOfDay, _time_from, _time_to)))
              {
                _factor = (_m == 0 ? 0 : (decimal)_n / (decimal)_m);
              }
            }
          }  //source
        }

        return (_range ? _factor_day : _factor);
      }
      catch (Exception _ex)
      {
        Log.Exception(_ex);
      }

      // A failure while reading the rows gives the neutral factor 1.
      return 1;
    } // GetFactor

    /// <summary>
    /// Parse a string date.
    /// Removes any hour value.
    /// </summary>
    /// <param name="StrDate">String representing a date.</param>
    private DateTime DateTimeParse(String StrDate)
    {
      // Anything from 'T' on is dropped before the exact parse, and a text that does not match
      // throws FormatException to the callers' catch blocks.
      return (DateTime.ParseExact(StrDate.Split('T')[0], "yyyy-MM-dd", null));
    } // DateTimeParse
  }
}
