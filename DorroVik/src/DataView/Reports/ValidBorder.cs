/*
 * Four side flags, all false by default, which SetBorders in ReportView turns into a one-unit
 * black border per true side.
 */
namespace DorroVik.DataView.Reports
{
    public class ValidBorder
    {
        public bool Top { get; set; }
        public bool Left { get; set; }
        public bool Right { get; set; }
        public bool Bottom { get; set; }

        public ValidBorder()
        {
            Top = false;
            Left = false;
            Right = false;
            Bottom = false;
        }
    }
}
