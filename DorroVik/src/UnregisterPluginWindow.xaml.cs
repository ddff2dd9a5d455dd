/*
 * A dialog lets the user unregister a plugin by hand. Generating the code disables cancel and
 * enables the save section. Saving writes the code to a .pm2 file under the user's Personal folder
 * and then closes. Unregistered tells the caller the outcome.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;
using System.Windows.Controls;
using DorroVik.Core.Plugins;

namespace DorroVik
{
    public partial class UnregisterPluginWindow : Window
	{
		#region Public Properties
		public bool Unregistered
		{
			get;
			private set;
		}
		#endregion

		#region Constructors
		public UnregisterPluginWindow(Lazy<IPlugin, IDictionary<string, object>> plugin)
		{
			Utils.SetCursor(Utils.Ponteiro.Arrow);
			this._plugin = plugin;

			InitializeComponent();
		}

		#endregion

		#region Public Methods
		#endregion

		#region Event Handlers
		/// <summary>
		/// Unregistered becomes true as soon as the code is generated. Cancel is disabled at the
		/// same time, so the user can no longer back out.
		/// </summary>
		private void btnDesregistrarManualmente_Click(object sender, RoutedEventArgs e)
		{
			btnCancel.IsEnabled = false;
			(sender as Button).IsEnabled = false;
			grdSaveInformation.IsEnabled = true;
			Unregistered = true;
			txtUnregisterCode.Text = Validation.GeneratePluginUnregisterCode(this._plugin);
		}

		private void btnSalvarDesregistro_Click(object sender, RoutedEventArgs e)
		{
			// The file name is built from "UnregisterCode" and the plugin's Name metadata, for
			// example UnregisterCode<Name>.pm2. The folder is created if it does not exist.
			string diretorio = Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProjectUtils.FolderDefault + "\\" + "UnregisterCode" + (_plugin.Metadata["Name"] as string) + ".pm2";
			if (!Directory.Exists(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProjectUtils.FolderDefault))
			{
				Directory.CreateDirectory(Environment.GetFolderPath(Environment.SpecialFolder.Personal) + "\\" + ProjectUtils.FolderDefault);
			}
			try
			{
				StreamWriter FileRef = new StreamWriter(diretorio, false);
				FileRef.WriteLine(txtUnregisterCode.Text);
				FileRef.Close();
				Unregistered = true;
				MessageBox.Show(Utils.StringLocalizavel("LICENSE_DorroVikPluginDesinstalado") + "\n" + Path.GetFullPath(diretorio));
			}
			catch
			{
				// Even if the file cannot be written, the plugin still counts as unregistered; the
				// user is only told the backup file failed.
				Unregistered = true;
				MessageBox.Show(Utils.StringLocalizavel("LICENSE_NotAbleToWriteBackupFile"), Utils.StringLocalizavel("SOFTWARE_NAME"), MessageBoxButton.OK, MessageBoxImage.Error);
			}
			Close();
		}

		/// <summary>
		/// Closing through cancel reports that nothing was unregistered.
		/// </summary>
		private void btnCancel_Click(object sender, RoutedEventArgs e)
		{
			Unregistered = false;
			Close();
		}
		#endregion

		#region Private Fields
		private Lazy<IPlugin, IDictionary<string, object>> _plugin;
		#endregion
	}
}
