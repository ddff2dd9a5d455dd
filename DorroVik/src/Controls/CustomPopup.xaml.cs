/*
 * Shows a list of items in a popup anchored to a target element and closes it after a set number
 * of one-second ticks. Show sets the placement, list data and border, then starts a Windows Forms
 * timer. t_Tick counts the ticks. The mouse handlers keep the popup open while the pointer is over
 * it and restart the count when it leaves.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;

namespace DorroVik.Controls
{
    /// <summary>
    /// Lógica de interacción para CustomPopup.xaml
    /// </summary>
    public partial class CustomPopup :System.Windows.Controls.Primitives.Popup
    {
        /// <summary>
        /// Ticks counted since Show or since the mouse last left the popup; the popup closes once
        /// this reaches MAX.
        /// </summary>
        private int count;
        /// <summary>
        /// True while the pointer is over the popup; a tick that reaches MAX does nothing while
        /// this is set.
        /// </summary>
        private bool hasFocus;
        private Timer t;

        public PlacementMode Placement;
        public CustomPopup()
        {
            InitializeComponent();
        }

        private int MAX=4;
        /// <summary>
        /// Each call creates a new timer and resets the count, so totalTime is the number of
        /// seconds before the popup closes. With the default of 4 and no hovering, the popup closes
        /// on the fourth tick, about four seconds after opening.
        /// </summary>
        public void Show<T>(System.Collections.ObjectModel.ObservableCollection<T> content, DataTemplate listViewTemplate, UIElement target, bool enableBorder=true, int totalTime=4) where T:class
        {
            myPopup.PlacementTarget = target;
            myPopup.PlacementRectangle = new System.Windows.Rect(0, 0, 30, 50);
            myPopup.VerticalOffset = -20;
            myPopup.Placement =this.Placement;
            lstView.ItemsSource = content;
            lstView.ItemTemplate = listViewTemplate;
            t = new Timer() {  Interval=1000 };
            t.Tick -= t_Tick;
            t.Tick += t_Tick;
            t.Start();
            MAX = totalTime;
            count = 0;
            if (enableBorder)
            {
                brd.BorderThickness = new Thickness(1);
                brd.BorderBrush = Brushes.Black;
            }
            myPopup.IsOpen = true;
        }

        private void t_Tick(object sender, EventArgs e)
        {
            count++;
            // If the count reaches MAX while hovered, counting goes on. MouseLeave then resets it
            // to zero, so the popup needs another MAX ticks after the pointer leaves.
            if (count >= MAX && !hasFocus)
            {
                myPopup.IsOpen = false;
                (sender as Timer).Stop();
            }
        }
        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            // Also stops the timer so no later tick acts on the popup; t is null if Show was never
            // called.
            this.IsOpen = false;
            if(t!=null)
            {
                t.Stop();
            }
        }
        private void myPopup_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            hasFocus = true;
        }

        private void myPopup_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            hasFocus = false;
            count = 0;
        }
    }
}
