/*
 * Groups WPF ToggleButton controls under a name; the constructor sets the name and starts with an
 * empty list.
 */
using System.Collections.Generic;
using System.Windows.Controls.Primitives;

namespace PluginTheEye
{
    public class TogglebuttonList
    {
        public string Name;
        public List<ToggleButton> tblist;
        public TogglebuttonList(string n)
        {
            Name = n;
            tblist = new List<ToggleButton>();
        }
    }
}
