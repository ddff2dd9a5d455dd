/*
 * A checkbox that carries an arbitrary extra object alongside its state.
 */
namespace DorroVik.DataView.Reports
{
    using System.Windows.Controls;

    public class ModifiedCheckBox : CheckBox
    {
        public object ExtraInfo { get; set; }
    }
}
