/*
 * Chooses the editor template for an alarm's limit cells and makes the alarm's Minimum and Maximum
 * match that editor's value type. A power-factor parameter gets PFPickerDataTemplate with
 * PowerFactor limits, any other parameter gets TextBoxDataTemplate with float limits, and an item
 * that is not an Alarm gets no template.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Annotations;
using System.Windows.Controls;
using System.Xml.Serialization;
using PnPAL;

namespace DorroVik.Alarm
{
    [System.Reflection.Obfuscation(Feature = "renaming", ApplyToMembers = true)]
    public class AlarmCellTemplateSelector : DataTemplateSelector
    {
        public override DataTemplate SelectTemplate(object item, DependencyObject container)
        {
            if (item is Alarm)
            {
                Alarm alarm = item as Alarm;
                if (alarm.Parameter.IsPF.GetValueOrDefault())
                {
                    // Limits are replaced only when Maximum holds a float or nothing, so limits
                    // that already have the right type are kept each time the template is chosen
                    // again. A parameter switched to power factor starts at 1 with characteristic
                    // r.
                    if ((alarm.Maximum is float?) || (alarm.Maximum == null))
                    {
                        alarm.Minimum = new Controls.PowerFactor
                        {
                            Value = 1,
                            Characteristic = Controls.PFType.r
                        };
                        alarm.Maximum = new Controls.PowerFactor
                        {
                            Value = 1,
                            Characteristic = Controls.PFType.r
                        };
                    }
                    return PFPickerDataTemplate;
                }
                else
                {
                    if ((alarm.Maximum is Controls.PowerFactor) || (alarm.Maximum == null))
                    {
                        alarm.Minimum = 0f;
                        alarm.Maximum = 0f;
                    }
                    return TextBoxDataTemplate;
                }
            }
            return null;
        }
        public DataTemplate PFPickerDataTemplate { get; set; }
        public DataTemplate TextBoxDataTemplate { get; set; }
    }
}
