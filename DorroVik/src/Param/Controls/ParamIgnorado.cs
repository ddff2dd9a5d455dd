/*
 * Float and int text box parameter types under separate names, adding no members.
 */
namespace DorroVik.Param.Controls
{
    public class ParamFloatIgnore : Controls.ParamFloatTextBox
    {
    }

    public class ParamIntIgnore : Controls.ParamIntTextBox
    {
    }
}
