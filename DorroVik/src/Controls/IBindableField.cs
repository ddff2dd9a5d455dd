using System;
using System.Windows.Data;

namespace DorroVik
{
    /// <summary>
    /// A control bound to a meter register (or to a parameter), as parameterisation reads and sets it.
    /// </summary>
    public interface IBindableField
    {
        /// <summary>The control's value, in the type of the register.</summary>
        object ValueAsObject { get; set; }

        /// <summary>The binding that the control made, or null.</summary>
        BindingExpressionBase bindExpression { get; set; }

        /// <summary>The value as text, as parameter files store it.</summary>
        string GetTextValue();

        void SetTextValue(string s);
    }

    /// <summary>A control that refreshes itself from the meter, and tells the screen when it did.</summary>
    public interface IUpdateControl
    {
        void Update();

        Action UpdateInvoke { get; set; }
    }
}
