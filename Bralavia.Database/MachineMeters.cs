/*
 * Holds one snapshot of a machine's meters as 64-bit cent amounts and counts. The fields fall into
 * three groups (play, won and jackpot; AFT transfers; EFT transfers), and each group has an
 * availability flag. IsEqual compares two snapshots group by group but checks only the groups
 * whose flag is set on the instance it is called on. Copy builds a separate instance field by
 * field, so editing the copy leaves the source unchanged.
 */
using System;

namespace Bralavia.Database {
  public class MachineMeters {
    /// <summary>
    /// This flag gates the Played, Won, Jackpot and ProgressiveJackpot fields, including their
    /// MaxValue partners, in IsEqual.
    /// </summary>
    public Boolean PlayWonAvalaible = false;

    /// <summary>
    /// Starts at -1 rather than 0. IsEqual never compares it, and Copy carries it over.
    /// </summary>
    public Int64 AccountingDenomCents = -1;
    public Int64 PlayedCents;
    public Int64 PlayedMaxValueCents;
    public Int64 PlayedQuantity;
    public Int64 PlayedMaxValueQuantity;

    public Int64 WonCents;
    public Int64 WonMaxValueCents;
    public Int64 WonQuantity;
    public Int64 WonMaxValueQuantity;

    public Int64 JackpotCents;
    public Int64 JackpotMaxValueCents;

    public Int64 ProgressiveJackpotCents;
    public Int64 ProgressiveJackpotMaxValueCents;

    /// <summary>
    /// Gates the eight AftToGm and AftFromGm fields in IsEqual.
    /// </summary>
    public Boolean AftFundTransferAvalaible = false;

    public Int64 AftToGmCents;
    public Int64 AftToGmMaxValueCents;
    public Int64 AftToGmQuantity;
    public Int64 AftToGmMaxValueQuantity;

    public Int64 AftFromGmCents;
    public Int64 AftFromGmMaxValueCents;
    public Int64 AftFromGmQuantity;
    public Int64 AftFromGmMaxValueQuantity;

    /// <summary>
    /// Gates the eight EftToGm and EftFromGm fields in IsEqual.
    /// </summary>
    public Boolean EftFundTransferAvalaible = false;

    public Int64 EftToGmCents;
    public Int64 EftToGmMaxValueCents;
    public Int64 EftToGmQuantity;
    public Int64 EftToGmMaxValueQuantity;

    public Int64 EftFromGmCents;
    public Int64 EftFromGmMaxValueCents;
    public Int64 EftFromGmQuantity;
    public Int64 EftFromGmMaxValueQuantity;

    /// <summary>
    /// IsEqual ignores this flag, and only Copy reads it.
    /// </summary>
    public Boolean HasJackpotTurns = false;

    /// <summary>
    /// The comparison is one-sided. If this instance has PlayWonAvalaible false and MM2 has true
    /// with other counts, the result is true; swapped, it is false, because the flag itself
    /// differs. With no flag set, the method returns true without touching MM2, so a null MM2 only
    /// throws when some flag is set.
    /// </summary>
    public Boolean IsEqual (MachineMeters MM2) {
      if (this.PlayWonAvalaible) {
        // A mismatch in the flag itself counts as a difference, so the group only matches when
        // both sides have it available.
        if (this.PlayWonAvalaible != MM2.PlayWonAvalaible
            || this.PlayedCents != MM2.PlayedCents
            || this.PlayedQuantity != MM2.PlayedQuantity
            || this.WonCents != MM2.WonCents
            || this.WonQuantity != MM2.WonQuantity
            || this.JackpotCents != MM2.JackpotCents
            || this.PlayedMaxValueCents != MM2.PlayedMaxValueCents
            || this.PlayedMaxValueQuantity != MM2.PlayedMaxValueQuantity
            || this.WonMaxValueCents != MM2.WonMaxValueCents
            || this.WonMaxValueQuantity != MM2.WonMaxValueQuantity
            || this.JackpotMaxValueCents != MM2.JackpotMaxValueCents
            || this.ProgressiveJackpotCents != MM2.ProgressiveJackpotCents
            || this.ProgressiveJackpotMaxValueCents != MM2.ProgressiveJackpotMaxValueCents)
        {
          return false;
        }
      }

      if (this.AftFundTransferAvalaible) {
        if (this.AftFundTransferAvalaible != MM2.AftFundTransferAvalaible
            || this.AftToGmCents != MM2.AftToGmCents
            || this.AftToGmQuantity != MM2.AftToGmQuantity
            || this.AftFromGmCents != MM2.AftFromGmCents
            || this.AftFromGmQuantity != MM2.AftFromGmQuantity
            || this.AftToGmMaxValueCents != MM2.AftToGmMaxValueCents
            || this.AftToGmMaxValueQuantity != MM2.AftToGmMaxValueQuantity
            || this.AftFromGmMaxValueCents != MM2.AftFromGmMaxValueCents
            || this.AftFromGmMaxValueQuantity != MM2.AftFromGmMaxValueQuantity)
        {
          return false;
        }
      }
      
      if (this.EftFundTransferAvalaible) {
        if (this.EftFundTransferAvalaible != MM2.EftFundTransferAvalaible
            || this.EftToGmCents != MM2.EftToGmCents
            || this.EftToGmQuantity != MM2.EftToGmQuantity
            || this.EftFromGmCents != MM2.EftFromGmCents
            || this.EftFromGmQuantity != MM2.EftFromGmQuantity
            || this.EftToGmMaxValueCents != MM2.EftToGmMaxValueCents
            || this.EftToGmMaxValueQuantity != MM2.EftToGmMaxValueQuantity
            || this.EftFromGmMaxValueCents != MM2.EftFromGmMaxValueCents
            || this.EftFromGmMaxValueQuantity != MM2.EftFromGmMaxValueQuantity)
        {
          return false;
        }
      }

      // Reached when every group enabled on this instance matches MM2, or when no group is enabled
      // at all.
      return true;
    }
    /// <summary>
    /// A null source gives a fresh default instance rather than null: all flags false, counters 0
    /// and AccountingDenomCents -1.
    /// </summary>
    public static MachineMeters Copy (MachineMeters OriginMeters) {
      MachineMeters _aux_meters;

      _aux_meters = new MachineMeters ();

      if (OriginMeters != null) {
        // Copy the Meters
        _aux_meters.PlayWonAvalaible = OriginMeters.PlayWonAvalaible;

        // Play
        _aux_meters.PlayedCents = OriginMeters.PlayedCents;
        _aux_meters.PlayedMaxValueCents = OriginMeters.PlayedMaxValueCents;
        _aux_meters.PlayedQuantity = OriginMeters.PlayedQuantity;
        _aux_meters.PlayedMaxValueQuantity = OriginMeters.PlayedMaxValueQuantity;
        // Won
        _aux_meters.WonCents = OriginMeters.WonCents;
        _aux_meters.WonMaxValueCents = OriginMeters.WonMaxValueCents;
        _aux_meters.WonQuantity = OriginMeters.WonQuantity;
        _aux_meters.WonMaxValueQuantity = OriginMeters.WonMaxValueQuantity;
        // Jackpot
        _aux_meters.JackpotCents = OriginMeters.JackpotCents;
        _aux_meters.JackpotMaxValueCents = OriginMeters.JackpotMaxValueCents;

        // Progressive Jackpot
        _aux_meters.ProgressiveJackpotCents = OriginMeters.ProgressiveJackpotCents;
        _aux_meters.ProgressiveJackpotMaxValueCents = OriginMeters.ProgressiveJackpotMaxValueCents;

        // AFT 
        _aux_meters.AftFundTransferAvalaible = OriginMeters.AftFundTransferAvalaible;

        _aux_meters.AftToGmCents = OriginMeters.AftToGmCents;
        _aux_meters.AftToGmMaxValueCents = OriginMeters.AftToGmMaxValueCents;
        _aux_meters.AftToGmQuantity = OriginMeters.AftToGmQuantity;
        _aux_meters.AftToGmMaxValueQuantity = OriginMeters.AftToGmMaxValueQuantity;

        _aux_meters.AftFromGmCents = OriginMeters.AftFromGmCents;
        _aux_meters.AftFromGmMaxValueCents = OriginMeters.AftFromGmMaxValueCents;
        _aux_meters.AftFromGmQuantity = OriginMeters.AftFromGmQuantity;
        _aux_meters.AftFromGmMaxValueQuantity = OriginMeters.AftFromGmMaxValueQuantity;

        // EFT
        _aux_meters.EftFundTransferAvalaible = OriginMeters.EftFundTransferAvalaible;

        _aux_meters.EftToGmCents = OriginMeters.EftToGmCents;
        _aux_meters.EftToGmMaxValueCents = OriginMeters.EftToGmMaxValueCents;
        _aux_meters.EftToGmQuantity = OriginMeters.EftToGmQuantity;
        _aux_meters.EftToGmMaxValueQuantity = OriginMeters.EftToGmMaxValueQuantity;

        _aux_meters.EftFromGmCents = OriginMeters.EftFromGmCents;
        _aux_meters.EftFromGmMaxValueCents = OriginMeters.EftFromGmMaxValueCents;
        _aux_meters.EftFromGmQuantity = OriginMeters.EftFromGmQuantity;
        _aux_meters.EftFromGmMaxValueQuantity = OriginMeters.EftFromGmMaxValueQuantity;

        // Others
        _aux_meters.AccountingDenomCents = OriginMeters.AccountingDenomCents;
        // These two fields sit outside the flagged groups. Any field added to the class must also
        // be copied here, or copies will hold its default value.
        _aux_meters.HasJackpotTurns = OriginMeters.HasJackpotTurns;
      }

      return _aux_meters;
    }
  }

}
