/*
 * Backstage tab that hosts the preference sub-tabs and their toolbar. Submit and Apply persist the
 * settings stores, and Cancel and Restore reload them; Submit and Cancel also close the backstage.
 * Saving first asks each preference item to commit, so its handlers can write values before the
 * stores are saved.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Fluent;
using DorroVik.Themes;

namespace DorroVik.Backstage.Preferences
{
    /// <summary>
    /// Interaction logic for Preferences.xaml
    /// </summary>
    public partial class Preferences : BackstageTabItem
    {
        public Preferences()
        {
            this.InitializeComponent();

            prefToolbar.Submit += (s, e) => { Save(); Quit(); };
            prefToolbar.Cancel += (s, e) => { Restore(); Quit(); };
            prefToolbar.Apply += (s, e) => { Save(); };
            prefToolbar.Restore += (s, e) => { Restore(); };
        }

        private void Save()
        {
            // Must run before the Save calls; values written by commit handlers would otherwise
            // not be persisted.
            this.CommitUnboundPreferences();
            Properties.Settings.Default.Save();
            Properties.Recent.Default.Save();
            Properties.Aneel.Default.Save();
        }

        private void Restore()
        {
            // Only Settings and Aneel are reloaded here; Recent is saved by Save but not reloaded.
            Properties.Settings.Default.Reload();
            Properties.Aneel.Default.Reload();
        }

        private void Quit()
        {
            // Assumes the main window is a MainWindow; any other type makes mw null.
            var mw = Application.Current.MainWindow as MainWindow;
            mw.ribbonBackstage.IsOpen = false;
        }

        /// <summary>
        /// Commits only PreferenceItems that are direct children of a StackPanel used as a tab's
        /// content; items nested deeper are not reached.
        /// </summary>
        private void CommitUnboundPreferences()
        {
            foreach (var bsTab in ribbonBackstageControl.Items)
            {
                if (bsTab is BackstageTabItem && (bsTab as BackstageTabItem).Content is StackPanel)
                {
                    foreach (var panelItem in ((bsTab as BackstageTabItem).Content as StackPanel).Children)
                    {
                        if (panelItem is PreferenceItem)
                        {
                            (panelItem as PreferenceItem).CommitPreference();
                        }
                    }
                }
            }
        }
    }
}
