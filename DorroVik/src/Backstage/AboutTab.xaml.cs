/*
 * Backs the About backstage tab. The constructor builds VersionLabel from the publish constants,
 * the process bitness and a publish date in the user's language, and creates Equipments before
 * InitializeComponent runs. LoadSupportedEquipments turns the equipment definitions into one
 * sorted line per maker, equipment and model, with that model's firmware versions joined by
 * commas. The update button runs an external updater up to three times (check, download, launch)
 * and shuts the application down once the last run is started.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics;
using System.Drawing.Printing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Navigation;
using System.Windows.Shapes;
using DorroVik.DefEquipamentos;
using DorroVik.Themes;

namespace DorroVik.Backstage
{
    /// <summary>
    /// Interaction logic for AboutTab.xaml
    /// </summary>
    public partial class AboutTab : Fluent.BackstageTabItem
    {
        public ObservableCollection<String> Equipments { get; set; }

        public String VersionLabel { get; set; }

        internal void LoadSupportedEquipments()
        {
            // Ordering by Firmware first puts each line's firmware versions in that order: maker
            // A, equipment E, model M with firmware 2.0 and 1.0 yields "A - E M - 1.0, 2.0".
            IEnumerable<EquipInfo> equipList = Utils.GetAllEquipmentDefinitions().Equipamentos.OrderBy(x => x.Firmware);
            List<string> lstEquip = new List<string>();

            foreach (EquipInfo info in equipList)
            {
                bool found = false;
                for (int i = 0; i < lstEquip.Count; i++)
                {
                    // The text up to and including the trailing " - " is the key of one model
                    // line, so a match means this is another firmware of a model already listed.
                    if (lstEquip[i].Contains((info.Fabricante + " - " + info.Equipamento.Name + " " + info.Modelo.Name + " - ")))
                    {
                        // A firmware already present in the line is skipped, so repeated
                        // definitions add it once.
                        if (!lstEquip[i].Contains(info.Firmware))
                        {
                            lstEquip[i] = lstEquip[i] + ", " + info.Firmware;
                        }
                        found = true;
                        break;
                    }
                }
                if (!found) lstEquip.Add(info.Fabricante + " - " + info.Equipamento.Name + " " + info.Modelo.Name + " - " + info.Firmware);
            }

            // Sorts the finished lines as whole strings, so they come out ordered by maker first.
            lstEquip.Sort();

            lView.ItemContainerStyle = (Style)base.FindResource("ListViewItemsBackstage");

            // Cleared first so that calling this again does not add duplicate lines.
            Equipments.Clear();
            lstEquip.ForEach(x =>
            {
                Equipments.Add(x);
            });
            Equipments = Utils.ToObservableCollection(Equipments.OrderBy(x => x));

        }

        private String GetVersionDate()
        {
            // The publish text is parsed with pt-BR rules and then shown as a short date ("d") in
            // the chosen language.
            DateTime date = DateTime.Parse(Publish.SofwarePublish, CultureInfo.GetCultureInfo("pt-BR"));
            string cultureInfo = DorroVik.Properties.Settings.Default.Idioma;
            // "default" means the theme loader's language, with pt-BR used when that returns null.
            if (cultureInfo.Equals("default"))
            {
                cultureInfo = ThemeLoader.GetDefaultLanguage() ?? "pt-BR";
            }
            return date.ToString("d", CultureInfo.GetCultureInfo(cultureInfo));
        }

        public AboutTab()
        {
            Equipments = new ObservableCollection<String>();
            VersionLabel = String.Format("{0} {1} (Build {2} {3} {4})", Publish.SoftwareName, Publish.SoftwareVersion, Publish.SoftwareBuild, (Environment.Is64BitProcess ? "64-bit" : "32-bit"), GetVersionDate());

            InitializeComponent();
        }

        private void Hyperlink_RequestNavigate(object sender, System.Windows.Navigation.RequestNavigateEventArgs e)
        {
            System.Diagnostics.Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri));
            e.Handled = true;
        }

        private void BackstageButton_Click(object sender, RoutedEventArgs e)
        {
            String version = "1574";
            String release = "pro";
            try
            {
                // Services.Connect is not called when NeverConnectToServer is set, and a failed
                // connection shows the connection-problem message.
                if ((!ThemeLoader.NeverConnectToServer) && (Services.Connect()))
                {
                    System.Diagnostics.ProcessStartInfo processStart = new System.Diagnostics.ProcessStartInfo();
                    // Runs the updater from the folder of the executing assembly.
                    processStart.WorkingDirectory = System.IO.Path.GetDirectoryName(System.Reflection.Assembly.GetExecutingAssembly().Location);
                    processStart.FileName = Utils.StringLocalizavel("UPDATER_UpdaterFileName");
                    processStart.Arguments = String.Format("{0} {1} {2} {3} {4}", version, release, "-c", "-p", (Environment.Is64BitProcess ? "x64" : "x86"));

                    System.Diagnostics.Process procUpdates = System.Diagnostics.Process.Start(processStart);
                    procUpdates.WaitForExit();

                    // Exit code 1 from the -c run leads to the -u run. Exit code 1 from that run
                    // starts the updater once more without either flag and shuts the application
                    // down. Any other first exit code shows no-update-found, and any other second
                    // one shows nothing.
                    if (procUpdates.ExitCode == 1)
                    {
                        processStart.Arguments = String.Format("{0} {1} {2} {3} {4}", version, release, "-u", "-p", (Environment.Is64BitProcess ? "x64" : "x86"));

                        System.Diagnostics.Process procDownload = System.Diagnostics.Process.Start(processStart);
                        procDownload.WaitForExit();

                        if (procDownload.ExitCode == 1)
                        {
                            processStart.Arguments = String.Format("{0} {1} {2} {3}", version, release, "-p", (Environment.Is64BitProcess ? "x64" : "x86"));

                            System.Diagnostics.Process.Start(processStart);
                            Application.Current.Shutdown();
                        }
                    }
                    else
                    {
                        Utils.ShowInfo("LOADER_NoUpdateFound");
                    }
                }
                else
                {
                    Utils.ShowInfo("ERROR_ConnectionProblem");
                }
            }
            catch
            {
                // Any exception along the way is reported as no update found.
                Utils.ShowInfo("LOADER_NoUpdateFound");
            }
        }
    }
}
