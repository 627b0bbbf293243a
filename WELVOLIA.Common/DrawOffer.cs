/*
 * Holds one draw offer as a read-only record. Each public property only returns an internal field,
 * so the values can be set only by code in the same assembly after the parameterless constructor
 * runs.
 */
using System;
using Bralavia.Constants.Legacy.Draws;

namespace WELVOLIA.Common
{
  public class DrawOffer
  {
    /// <summary>
    /// These fields are internal rather than private so that code in the assembly can fill them
    /// directly; no property has a setter.
    /// </summary>
    internal String                                       m_key;
    internal Int32                                        m_n;
    internal Int32                                        m_m;
    internal DrawGenderFilter                             m_gender_filter;
    internal Int32                                        m_weekday;
    internal DateTime                                     m_day;
    internal Int32                                        m_time_from;
    internal Int32                                        m_time_to;
    internal Int32                                        m_level_tier_mask;
    internal DRAW_OFFER_SOURCE                            m_offer_source;

    public String             Key                 { get { return m_key; } }
    public Int32              N                   { get { return m_n; } }
    public Int32              M                   { get { return m_m; } }
    public DrawGenderFilter   GenderFilter        { get { return m_gender_filter; } }
    public Int32              Weekday             { get { return m_weekday; } }
    public DateTime           Day                 { get { return m_day; } }
    public Int32              TimeFrom            { get { return m_time_from; } }
    public Int32              TimeTo              { get { return m_time_to; } }
    public DRAW_OFFER_SOURCE  OfferSource         { get { return m_offer_source; } }

    public Int32              LevelTierMask       { get { return m_level_tier_mask; } }

    /// <summary>
    /// Leaves every field at its default: a null key, zeros, default enum values and
    /// DateTime.MinValue for the day.
    /// </summary>
    public DrawOffer()
    {
    }
  }
}
