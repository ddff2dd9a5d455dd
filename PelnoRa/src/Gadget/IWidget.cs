using System.Windows.Media;

namespace DorroVik.Gadget
{
    /// <summary>
    /// What the option button of a widget's container asks the widget for.
    /// </summary>
    public enum OptionButtonTypes
    {
        None,
        Maximize
    }

    /// <summary>
    /// A welcome-screen widget: a UserControl that a WidgetContainer or a WidgetWindow hosts.
    /// </summary>
    public interface IWidget
    {
        Brush WidgetColor { get; }

        void Start();

        void OnShowOptions(OptionButtonTypes type);
    }
}
