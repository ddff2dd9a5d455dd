/*
 * Turns a harmonic order into a display name, a zero-based index and an availability flag. The
 * default constructor and any order of zero or less give an unavailable entry with an empty name.
 */
namespace DorroVik.DataView.Reports
{
    public class HarmonicsLevel
    {
        public bool isAvailable { get; set; }
        public string Name { get; set; }
        public int Index { get; set; }

        public HarmonicsLevel()
        {
            isAvailable = false;
            Name = "";
            Index = 0;
        }

        public HarmonicsLevel(int level)
        {
            if (level <= 0)
            {
                isAvailable = false;
                Name = "";
                Index = 0;
            }
            else if (level > 25)
            {
                isAvailable = true;
                Name = level.ToString();
                Index = 25;
            }
            else
            {
                isAvailable = true;
                Name = level.ToString();
                Index = level - 1;
            }
        }
    }
}
