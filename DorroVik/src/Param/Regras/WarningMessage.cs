/*
 * Shows a localized warning box each time the field's integer value differs from the last value
 * seen, and always passes.
 */
using System.Xml.Serialization;
using DorroVik.Param.Controls;

namespace DorroVik.Param.Regras
{
    public class WarningMessage : ParamRule
    {
        int _lastValue;

        [XmlIgnore]
        private IBindableField ReferenceField;
        public string Reference { get; set; }
        public string WarningText { get; set; }

        public override bool? Validate(object comparer)
        {
            // comparer must be a boxed int, or the cast throws.
            if (_lastValue != (int)comparer)
            {
                // MessageBox.Show blocks until the user dismisses it, so validation waits.
                System.Windows.MessageBox.Show(Utils.StringLocalizavel(WarningText), Utils.StringLocalizavel("TEXT_Aviso"), 
                    System.Windows.MessageBoxButton.OK, System.Windows.MessageBoxImage.Warning);
                _lastValue = (int)comparer;
            }
            return true;
        }
        public override void RegisterDependencies(IDependencySolver solver)
        {
            ReferenceField = solver.RetrieveField(Reference);
            // Seeds _lastValue from the referenced field, so a first value equal to it raises no
            // warning; that field must hold a boxed int.
            _lastValue = (int)ReferenceField.ValueAsObject;
        }
    }
}
