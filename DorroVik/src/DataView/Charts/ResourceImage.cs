using System.Drawing;
using System.IO;

namespace DorroVik.DataView.Charts
{
    /// <summary>
    /// Imagens que os gráficos desenham: a marca d'água do tema, lida do arquivo do programa.
    /// </summary>
    internal static class ResourceImage
    {
        internal static Bitmap watermark
        {
            get { return new Bitmap(Path.Combine(Utils.appPath, "img", "theme", "watermark.png")); }
        }
    }
}
