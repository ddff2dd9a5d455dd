using System.ComponentModel;

namespace DorroVik.Applications
{
    public delegate void MiniAppFinishedEventHandler(object sender, MiniAppFinishedEventArgs e);

    /// <summary>
    /// Aplicação em lote que roda em segundo plano: informa o andamento e avisa quando termina.
    /// </summary>
    public interface IApplication
    {
        event ProgressChangedEventHandler ProgressChanged;

        event MiniAppFinishedEventHandler ApplicationFinished;

        void Start();

        string GetId();
    }
}
