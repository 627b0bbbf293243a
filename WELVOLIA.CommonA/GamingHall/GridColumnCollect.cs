/*
 * Holds the display settings for one grid column: its position, header, visibility, width, order,
 * text style, format, alignment and the type of value it shows.
 */
namespace WELVOLIA.CommonA.GamingHall
{
    public class GridColumnCollect
    {
        public int Index { get; set; }
        public string HeaderTitle { get; set; }
        public bool Visible { get; set; }
        public string ColumnName { get; set; }
        public int Width { get; set; }
        public int Order { get; set; }
        public bool BoldRedText { get; set; }
        public bool IsIdentity { get; set; }
        public string Format { get; set; }
        public int Alignment { get; set; }
        public System.Type Type { get; set; }

        public GridColumnCollect()
        {
        }
        /// <summary>
        /// Sets only the index, value type, format, alignment and identity flag; HeaderTitle,
        /// ColumnName, Visible, Width, Order and BoldRedText keep their defaults (null, false or 0)
        /// until assigned.
        /// </summary>
        public GridColumnCollect(
            int i,
            System.Type type,
            string format = "",
            int aligment = 0,
            bool identity = false
            )
        {
            IsIdentity = identity;
            Format = format;
            Alignment = aligment;
            Type = type;
            Index = i;
        }
    }
}
