/*
 * Connects the install window with its model. tryToInstallApp checks for a device, installs the
 * file, and sets the model's StatusMessage to one of three messages. The model raises an event,
 * and messageStatusChanged copies that message into the window's statusText.
 */
using DorroVik.Controls;
namespace DorroVik.mobileApp
{
	public class MobileInstalationController
	{
		
		const string INSTALLATION_SUCCESSFUL = "Aplicativo Instalado com sucesso!";
		const string INSTALLATION_ERROR = "Erro na instalação do aplicativo!";
        const string NO_DEVICE_CONNECTED = "Nenhum dispositivo Android conectado";
		private MobileInstalationModel.InstalationStatusHandler modelDelegate;
		private MobileInstalationModel model;
        private InstallAppWindow view;
        private string filePath;

        /// <summary>
        /// Subscribing here means every status the model receives reaches the view.
        /// </summary>
        public MobileInstalationController(MobileInstalationModel m, InstallAppWindow v, string fp) {
			model = m;
			view = v;
            filePath = fp;
			modelDelegate = new MobileInstalationModel.InstalationStatusHandler(messageStatusChanged);
			model.StatusMessageChanged += modelDelegate;
        }

        public void tryToInstallApp() {
            // The device list is refreshed here and again inside install.
            if (AndroidInstalator.isDeviceConnected()) {
                bool installed = AndroidInstalator.install(filePath) ;
                // Picks the success or error message from the install call's boolean result.
                model.StatusMessage = installed ? INSTALLATION_SUCCESSFUL : INSTALLATION_ERROR;
            } else {
                model.StatusMessage = NO_DEVICE_CONNECTED;
            } 
        }
        
        public void messageStatusChanged(object sender, InstalationStatusEventArgs e)
		{
			object statusMessage = e.StatusMessage;
			view.statusText.Text = statusMessage.ToString();
		}
    }
}
