// Stand-in for OxyPlot.Wpf's PngExporter: hands the drawing on to OxyPlot.SkiaSharp's PngExporter.
using System.IO;
using System.Windows.Media.Imaging;

namespace OxyPlot.Wpf
{
    /// <summary>Writes a plot model as a PNG picture, over a background color.</summary>
    public static class PngExporter
    {
        public static void Export(IPlotModel model, string fileName, int width, int height, OxyColor background, double resolution = 96)
        {
            using (FileStream stream = File.Create(fileName))
            {
                Export(model, stream, width, height, background, resolution);
            }
        }

        public static BitmapSource ExportToBitmap(IPlotModel model, int width, int height, OxyColor background, double resolution = 96)
        {
            MemoryStream stream = new MemoryStream();
            Export(model, stream, width, height, background, resolution);
            stream.Position = 0;
            BitmapImage bitmap = new BitmapImage();
            bitmap.BeginInit();
            bitmap.CacheOption = BitmapCacheOption.OnLoad;
            bitmap.StreamSource = stream;
            bitmap.EndInit();
            bitmap.Freeze();
            return bitmap;
        }

        // The background is the model's own where it has one, else the given color.
        private static void Export(IPlotModel model, Stream stream, int width, int height, OxyColor background, double resolution)
        {
            PlotModel plotModel = model as PlotModel;
            OxyColor ownBackground = plotModel != null ? plotModel.Background : OxyColors.Undefined;
            if (plotModel != null && ownBackground.IsInvisible())
            {
                plotModel.Background = background;
            }
            try
            {
                new OxyPlot.SkiaSharp.PngExporter { Width = width, Height = height, Dpi = (float)resolution }.Export(model, stream);
            }
            finally
            {
                if (plotModel != null)
                {
                    plotModel.Background = ownBackground;
                }
            }
        }
    }
}
