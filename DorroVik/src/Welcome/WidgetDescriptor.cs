using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Media;
using DorroVik.Gadget;
using DorroVik.Welcome.Widgets;

namespace DorroVik.Welcome
{
    /// <summary>What the welcome screen shows of a widget in its bar and saves of it in its layout.</summary>
    public interface IWidgetDescriptor
    {
        Brush WidgetColor { get; }
        /// <summary>The name that the layout setting (WidgetPosition) saves the widget under.</summary>
        string WidgetName { get; }
        string ImagePath { get; }
        string WidgetToolTip { get; }
        bool CanBeDeattached { get; }
        bool HasAllDragMode { get; }
    }

    /// <summary>
    /// A widget that the welcome screen's bar offers, by name: the program's own and those that plug-ins add to
    /// WidgetsFromPlugins.
    /// </summary>
    public class WidgetDescriptor : INotifyPropertyChanged
    {
        private static readonly Dictionary<string, Type> OwnWidgets = new Dictionary<string, Type>
        {
            { WidgetWeather.Name, typeof(WidgetWeather) },
            { WidgetNewsFeed.Name, typeof(WidgetNewsFeed) },
            { WidgetUserFeedback.Name, typeof(WidgetUserFeedback) }
        };

        /// <summary>The widgets of the plug-ins, by name; each type has a constructor without parameters.</summary>
        public static Dictionary<string, Type> WidgetsFromPlugins = new Dictionary<string, Type>();

        private bool _isWidgetSelected;

        public event PropertyChangedEventHandler PropertyChanged;

        public string Name { get; private set; }

        /// <summary>True while the widget is shown, on the canvas or in a window of its own.</summary>
        public bool IsWidgetSelected
        {
            get { return _isWidgetSelected; }
            set
            {
                if (value != _isWidgetSelected)
                {
                    _isWidgetSelected = value;
                    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("IsWidgetSelected"));
                }
            }
        }

        private static IEnumerable<KeyValuePair<string, Type>> AllWidgets
        {
            get { return OwnWidgets.Concat(WidgetsFromPlugins); }
        }

        public static List<WidgetDescriptor> CreateDescriptors()
        {
            return AllWidgets.Select(x => new WidgetDescriptor { Name = x.Key }).ToList();
        }

        /// <summary>A new widget of that name, not started; null for a name that no widget has.</summary>
        public static IWidget SpawnNewWidget(string name)
        {
            Type type = AllWidgets.Where(x => x.Key == name).Select(x => x.Value).FirstOrDefault();
            return type == null ? null : Activator.CreateInstance(type) as IWidget;
        }
    }
}
