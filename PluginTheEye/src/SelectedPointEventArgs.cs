/*
 * Carries the list of point names chosen through a selection event.
 */
using System.Collections.Generic;

namespace PluginTheEye {
    public class SelectedPointEventArgs {
        public SelectedPointEventArgs(List<string> points) {
            Points = points;
        }
        public List<string> Points { get; }
    }
}
