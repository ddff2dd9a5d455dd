using System.Windows;
using System.Windows.Data;

namespace DorroVik.Param.Controls
{
    /// <summary>
    /// A field that holds no meter register: rules that name it bind to Property of its control,
    /// through Converter when that is not null.
    /// </summary>
    public interface IParamWithNoRegister
    {
        DependencyProperty Property { get; }

        IValueConverter Converter { get; }
    }
}
