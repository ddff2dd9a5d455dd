/*
 * Lets the user build an ordered list of screens in a slider control and mark a screen in a list
 * view as the fixed screen. Construction maps each register value to a screen by ID, fills the
 * slider with the matches and fills the list view with all screens. Register values and
 * fixedScreen are one-based, screen IDs are zero-based, and a fixedScreen of zero means none.
 * Fixed state lives in each screen's IsSelectedAsFixedScreen flag, which the checkbox, the
 * hyperlink label and the IsFixedScreen and SelectedScreen properties read or write. Slider
 * changes, checkbox clicks and deselect-all call UpdateParam when it is set.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows;
using PnPAL.Register;
using DorroVik.Controls;

namespace DorroVik.Param
{
    /// <summary>
    /// Interaction logic for ScreenSelector.xaml
    /// </summary>
    public partial class ScreenSelector : INotifyPropertyChanged
    {
        private readonly String NO_SELECTED_SCREEN = Utils.StringLocalizavel("PARAM_NoSelectedScreen");
        internal IEnumerable<RegisterBase> regs;
        /// <summary>
        /// While this is false, SlideChecked and SlideUnchecked do nothing, so a checkbox update
        /// made by code does not rewrite the fixed flags.
        /// </summary>
        private Boolean doUncheck = true;
        
        public Boolean IsCheckedScreen { get; set; }
        
        public Action UpdateParam { get; set; }

        public ScreenSelector()
        {
            InitializeComponent();
        }

        public ScreenSelector(IEnumerable<RegisterBase> r, List<EquipmentScreen> screens, Int32 fixedScreen)
        {
            InitializeComponent();

            this.regs = r;
            this.CustomScreens = screens;
            this.LoadScreens(fixedScreen);

            // The checkbox is set to mirror the reported screen's fixed flag, and doUncheck is
            // cleared around that assignment so the Slide methods leave every flag as it is.
            this.ctrlScreenListView.UpdateFixedScreenToggleButton = (x) =>
            {
                if (x == null) return;

                doUncheck = false;
                this.chkFixedScreen.IsChecked = x.IsSelectedAsFixedScreen;
                doUncheck = true;
            };
        } 

        internal void LoadScreens(Int32 fixedScreen)
        {
            if (this.regs == null || this.CustomScreens == null)
                throw new InvalidOperationException("Registers or Screens not initialized");

            var presentScreens = new List<EquipmentScreen>();
            // Register values are one-based: a value of 3 picks the screen with ID 2. Values with
            // no matching screen are skipped, so the slider can hold fewer items than there are
            // registers, in register order.
            for (int i = 0, count = this.regs.Count(); i < count; i++)
            {
                var reg = this.regs.ElementAt(i);

                var findedScreen = this.CustomScreens.FirstOrDefault(x => x.ID == (reg.Value.Value - 1));
                
                if(findedScreen != null)
                    presentScreens.Add(findedScreen);
            }

            ctrlScreenSlider.InitializeScreens(presentScreens);
            // The handler is attached after InitializeScreens because that call replaces Items
            // with a new collection, and a handler added earlier would stay on the old one.
            ctrlScreenSlider.Items.CollectionChanged += Items_CollectionChanged;
            ctrlScreenListView.InitializeScreens(this.CustomScreens);
            FixScreen(fixedScreen);
        }

        private void Items_CollectionChanged(object sender, System.Collections.Specialized.NotifyCollectionChangedEventArgs e)
        {
            if (UpdateParam != null)
            {
                UpdateParam.Invoke();
            }
        }

        internal void LoadScreens(Int32 fixedScreen, List<EquipmentScreen> screens)
        {
            if (this.regs == null || this.CustomScreens == null)
                throw new InvalidOperationException("Registers or Screens not initialized");

            // Before the new fixed screen is applied, this clears every fixed flag, the checkbox
            // state and the label, and it calls UpdateParam.
            btnDeselectAll_Click_1(this, new RoutedEventArgs());

            ctrlScreenSlider.InitializeScreens(screens.ToList());
            // InitializeScreens has just replaced the collection again, so the handler must be
            // attached to the new instance.
            ctrlScreenSlider.Items.CollectionChanged += Items_CollectionChanged;
            FixScreen(fixedScreen);
        }

        private void FixScreen(Int32 fixedScreen)
        {
            // Zero means no fixed screen, and other values are one-based: 4 becomes ID 3. Single
            // throws unless exactly one list-view item has that ID.
            if (fixedScreen != 0)
            {
                fixedScreen -= 1;

                var fixedItem = this.ctrlScreenListView.Items.Single(x => x.ID == fixedScreen);
                // The checkbox state is only set to checked when the screen now selected in the
                // list view is the fixed one.
                if ((ctrlScreenListView.Selected != null) && (ctrlScreenListView.Selected == fixedItem))
                    IsCheckedScreen = true;
                fixedItem.IsSelectedAsFixedScreen = true;

                ChangeHyperlinkText(fixedItem.Description);
            }
            else
            {
                foreach (var item in ctrlScreenListView.Items)
                    item.IsSelectedAsFixedScreen = false;

                ChangeHyperlinkText();
                IsCheckedScreen = false;
            }
            // Both notifications are raised on either branch, so bindings re-read IsFixedScreen
            // and IsCheckedScreen.
            OnPropertyChanged("IsFixedScreen");
            OnPropertyChanged("IsCheckedScreen");
        }

        private void ChangeHyperlinkText(String text = null)
        {
            // With null or empty text, the label shows the no-selection message, loses its
            // underline, is disabled and drops its tooltip.
            if (String.IsNullOrEmpty(text))
            {
                lblSelected.Inlines.Clear();
                lblSelected.Inlines.Add(NO_SELECTED_SCREEN);
                lblSelected.TextDecorations = new TextDecorationCollection();
                lblSelected.IsEnabled = false;
                txtSelected.ToolTip = null;

                return;
            }
            lblSelected.Inlines.Clear();
            lblSelected.Inlines.Add(text);
            lblSelected.TextDecorations = new TextDecorationCollection { TextDecorations.Underline };
            lblSelected.IsEnabled = true;
            txtSelected.ToolTip = text;
        }


        internal List<EquipmentScreen> CustomScreens { get; set; }

        public Boolean IsFixedScreen
        {
            get
            {
                // This is true as soon as at least one list-view item is flagged as fixed.
                return !this.ctrlScreenListView.Items.All(x => !x.IsSelectedAsFixedScreen);
            }
        }

        public Int32 SelectedScreen
        {
            get
            {
                // Single needs exactly one flagged item and throws with none or with several, so
                // IsFixedScreen tells whether this can be read.
                return this.ctrlScreenListView.Items.Single(x => x.IsSelectedAsFixedScreen).ID;
            }
        }

        #region click events
        private void btnRight_Click(object sender, RoutedEventArgs e)
        {
            ctrlScreenSlider.Move(DIRECTION.RIGHT);
        }

        private void btnLeft_Click(object sender, RoutedEventArgs e)
        {
            ctrlScreenSlider.Move(DIRECTION.LEFT);
        }

        private void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            var selected = this.ctrlScreenListView.SelectedScreens;
            if (selected != null)
                ctrlScreenSlider.AddItems(selected);
        }

        private void chkFixedScreen_Click(object sender, RoutedEventArgs e)
        {
            if (this.UpdateParam != null)
            {
                this.UpdateParam();
            }
            
            if (this.IsCheckedScreen)
                this.SlideChecked();
            else
                this.SlideUnchecked();
        }

        private void SlideChecked()
        {
            if (doUncheck)
            {
                // The list view's current selection becomes the only screen flagged as fixed, and
                // every other flag is cleared.
                var selectedID = (this.ctrlScreenListView.SelectedItem as EquipmentScreen).ID;

                foreach (var item in this.ctrlScreenListView.Items)
                    item.IsSelectedAsFixedScreen = (item.ID == selectedID);

                var screen = this.ctrlScreenListView.Items.FirstOrDefault(x => x.IsSelectedAsFixedScreen);
                if (screen != null)
                    ChangeHyperlinkText(screen.Description);

                this.OnPropertyChanged("IsFixedScreen");
            }

        }

        private void SlideUnchecked()
        {
            if (doUncheck)
            {
                // Every flag is cleared and the label returns to the no-selection message.
                foreach (var item in this.ctrlScreenListView.Items)
                {
                    item.IsSelectedAsFixedScreen = false;
                    ChangeHyperlinkText();
                }
                this.OnPropertyChanged("IsFixedScreen");
            }
        }

        private void btnDeselectAll_Click_1(object sender, RoutedEventArgs e)
        {
            if (this.UpdateParam != null)
            {
                this.UpdateParam();
            }
            
            // The checkbox state and all fixed flags are reset, then both properties are announced
            // so bound controls update.
            IsCheckedScreen = false;
            foreach (var item in this.ctrlScreenListView.Items)
            {
                item.IsSelectedAsFixedScreen = false;
            }
            ChangeHyperlinkText();
            OnPropertyChanged("IsCheckedScreen");
            OnPropertyChanged("IsFixedScreen");
        }    
        #endregion

        private void Hyperlink_Click(object sender, RoutedEventArgs e)
        {
            // This selects the fixed screen in the list view and does nothing when no screen is
            // flagged.
            var fixedScreen = this.ctrlScreenListView.Items.FirstOrDefault(x => x.IsSelectedAsFixedScreen);
            if (fixedScreen != null)
                this.ctrlScreenListView.SelectedItem = fixedScreen;
        }

        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void OnPropertyChanged(String Name)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(Name));
        }

        #endregion
    }
}
