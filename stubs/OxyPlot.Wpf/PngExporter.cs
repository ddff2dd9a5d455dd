// Stand-in for OxyPlot.Wpf's PngExporter: no renderer is rebuilt, so the picture is the plot's background at the asked size.
using System.IO;
using System.Windows;
using System.Windows.Media;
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

        // The model is updated as for a drawing; the picture holds its background (the model's own where it has one).
        private static void Export(IPlotModel model, Stream stream, int width, int height, OxyColor background, double resolution)
        {
            PlotModel plotModel = model as PlotModel;
            if (model != null)
            {
                model.Update(true);
            }
            OxyColor color = plotModel != null && !plotModel.Background.IsInvisible() ? plotModel.Background : background;
            DrawingVisual visual = new DrawingVisual();
            using (DrawingContext context = visual.RenderOpen())
            {
                context.DrawRectangle(new SolidColorBrush(Color.FromArgb(color.A, color.R, color.G, color.B)), null, new Rect(0, 0, width, height));
            }
            RenderTargetBitmap bitmap = new RenderTargetBitmap(width, height, resolution, resolution, PixelFormats.Pbgra32);
            bitmap.Render(visual);
            PngBitmapEncoder encoder = new PngBitmapEncoder();
            encoder.Frames.Add(BitmapFrame.Create(bitmap));
            encoder.Save(stream);
        }
    }
}
