using System;

namespace WELVOLIA.Common
{
  // DrawBingoFormat: prints a draw number the bingo way, with the letter of its B-I-N-G-O column
  // in front; the draw's numbers 1..MaxNumber are split into five equal columns (1..75 gives
  // B 1-15, I 16-30, N 31-45, G 46-60, O 61-75). Numbers outside 1..MaxNumber print bare.
  public static class DrawBingoFormat
  {
    private const String BINGO_LETTERS = "BINGO";

    public static String NumberToBingo(Int64 Number, Int64 MaxNumber)
    {
      Int64 _column_size;
      Int32 _column;

      if (MaxNumber <= 0 || Number < 1 || Number > MaxNumber)
      {
        return Number.ToString();
      }

      _column_size = (MaxNumber + BINGO_LETTERS.Length - 1) / BINGO_LETTERS.Length;
      _column = (Int32)Math.Min((Number - 1) / _column_size, BINGO_LETTERS.Length - 1);

      return BINGO_LETTERS[_column] + " " + Number.ToString().PadLeft(MaxNumber.ToString().Length, '0');
    } // NumberToBingo
  } // DrawBingoFormat
}
