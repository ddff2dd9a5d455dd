using DorroVik.Core;
using System.Windows.Media;

namespace DorroVik.Instantanea
{
    /// <summary>
    /// Tab contract for instantaneous views: an icon, a title, an open flag, the bound meter item
    /// and calls to stop and resume reading.
    /// </summary>
    public interface IInstantaneousTab
    {
        ImageSource AvalonTabIcon { get; set; }
        string AvalonTabTitle { get; }
        bool IsDocumentOpen { get; set; }
        void Close();

        CustomListViewItem AvalonMeter { get; set; }

        void ResumeReading();
        void StopReading();
    }
    public enum OxyPlotColor
    {
        /// <summary>
        /// Values are written as 0xRRGGBB hex triplets with no alpha byte; for example Orange
        /// 0xFFA500 has red 0xFF, green 0xA5 and blue 0x00.
        /// </summary>
        Red = 0xFF0000,
        Green = 0x00FF00,
        Blue = 0x0000FF,
        Orange = 0xFFA500,
        Purple = 0x800080,
        Pink = 0xFFC0CB,
        
        BlueAnalyser = 0x00AFEF,
        GreenControl = 0x67C236,
        OragemMeter = 0xFF7919,
        Grey        = 0x555555
    }
}
