namespace DorroVik.Param.Controls
{
    /// <summary>The converters of a text box field, named by the parameter description files.</summary>
    public enum TextBoxConverterType
    {
        standard,
        division,
        MultiplesRegsDivision,
        DoubleRegs
    }

    /// <summary>The converters of a date and time field.</summary>
    public enum DateTimePickerConverterType
    {
        BravazoDateTime,
        LegacyDateTime
    }

    /// <summary>The converters of a numeric up-down field.</summary>
    public enum DoubleUpDownConverterType
    {
        LegacyTempoTensaoInvalida
    }
}
