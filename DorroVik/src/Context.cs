/*
 * Holds a single process-wide help identifier that any code can read or set.
 */
namespace DorroVik
{
    public static class Context
    {
        public static int HelpID { get; set; }
    }
}
