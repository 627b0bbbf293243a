/*
 * Draws one prize category at random, weighted by each category's percent probability, using a
 * shared cryptographic generator.
 */
namespace WELVOLIA.Common
{
  using System;
  using System.Collections.Generic;
  using System.Security.Cryptography;
  using System.Linq;

  internal class ProbabilityDraws
  {
    private SinglePrizeCategory[] m_prizes;

    static private RandomNumberGenerator m_random = new RNGCryptoServiceProvider();
    
    static readonly decimal totalProbability = 100;

    internal ProbabilityDraws(IList<SinglePrizeCategory> prizes)
    {
      m_prizes = SinglePrizeCategory.ToArray(prizes);
    }

    internal bool IsValid()
    {
      // The draw is valid only when the probabilities sum to exactly 100; a total of 99.99 fails.
      decimal sumProb;

      sumProb = 0;

      foreach (SinglePrizeCategory prize in m_prizes)
      {
        sumProb += prize.m_percent_probability;
      }

      if (sumProb != totalProbability)
      {
        return false;
      }

      return true;
    }

    public SinglePrizeCategory Draw()
    {
      decimal num;
      decimal accum;
      SinglePrizeCategory bigest;
      byte[] randomBytes;

      randomBytes = new byte[8];

      // The generator is static and shared by all instances, so reads from it are serialized.
      lock (m_random)
      {
        m_random.GetBytes(randomBytes);
      }

      // The top 53 random bits divided by 2^53 give a double in [0, 1), which is scaled to [0,
      // 100). For example, a shifted value of 2^52 yields 50.
      num = (decimal)((BitConverter.ToUInt64(randomBytes, 0) >> 11) / (double)(1UL << 53) * 100);

      bigest = new SinglePrizeCategory(new Currency(0), 0, 0, 0, Bralavia.Constants.Legacy.CashDeskDraw.PrizeType.Nothing, false);

      accum = 0;
      foreach (SinglePrizeCategory prize in m_prizes)
      {
        if (prize.m_percent_probability <= 0)
        {
          continue;
        }

        if (prize.m_percent_probability > bigest.m_percent_probability)
        {
          bigest = prize;
        }

        accum += prize.m_percent_probability;

        // This is a cumulative walk: with probabilities 30 and 70, num 30 picks the first and 30.5
        // the second. Zero or negative entries were skipped above.
        if (num <= accum)
        {
          return prize;
        }
      }

      // If not return before, this means that the sum of the probabilities is under 100%
      // Return the item with the maximum probability.
      return bigest;
    }

  }
}
