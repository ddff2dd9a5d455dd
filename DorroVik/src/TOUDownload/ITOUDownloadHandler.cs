using System.Collections.Generic;
using DorroVik.Core;
using DorroVik.Instantanea;
using DorroVik.TimeOfUse;
using DorroVik.TOUDownload.Data;

namespace DorroVik.TOUDownload
{
    /// <summary>
    /// Downloads a meter's time-of-use registers in the layout that its model keeps;
    /// DownloadDefinition.GetHandler picks the model's handler.
    /// </summary>
    public interface ITOUDownloadHandler
    {
        DownloadDefinition Definition { get; set; }

        ITimeOfuseHandler TimeOfUseHandler { get; set; }

        object[] Download(Meter e, DownloadConfig cfg);

        bool CheckConfig(Meter e, DownloadConfig cfg);

        List<Grupo> LoadMonitorableGroups();
    }
}
