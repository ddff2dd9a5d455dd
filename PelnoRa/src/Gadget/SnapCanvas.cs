using System;
using System.Windows;
using System.Windows.Controls;

namespace DorroVik.Gadget
{
    /// <summary>
    /// The welcome screen's canvas; ForceSnap puts every child on a 10 px grid.
    /// </summary>
    public class SnapCanvas : Canvas
    {
        private const double GridSize = 10;

        public void ForceSnap()
        {
            foreach (UIElement child in Children)
            {
                SetLeft(child, Math.Round(GetLeft(child) / GridSize) * GridSize);
                SetTop(child, Math.Round(GetTop(child) / GridSize) * GridSize);
            }
        }
    }
}
