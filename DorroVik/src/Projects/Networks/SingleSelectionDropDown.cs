using System.Windows.Controls;

namespace DorroVik
{
    /// <summary>
    /// A drop-down list of which one item is chosen at a time; SelectedValue holds the chosen value.
    /// </summary>
    public class SingleSelectionDropDown : ComboBox
    {
    }
}
