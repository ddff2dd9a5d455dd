/*
 * A ToggleButton with a fixed 18-pixel height. It takes the AlarmToggleButton style from a
 * resource dictionary that is loaded once for the type and shared by all instances.
 */
using System.Reflection;
using System.Windows;
using System.Windows.Controls.Primitives;

namespace DorroVik.Controls
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class SlideToggleButton : ToggleButton
    {
        static ResourceDictionary resDict2 = Application.LoadComponent(new System.Uri("/DorroVik;component/templates/ToggleButton.xaml", System.UriKind.Relative)) as ResourceDictionary;
        public SlideToggleButton()
        {
            Height = 18;
            Style = (Style)resDict2["AlarmToggleButton"];
        }
    }
}
