/*
 * Category kinds for automation elements, plus a contract editors follow to validate, submit, read
 * and localize error codes.
 */
namespace DorroVik.Automation
{
    public enum CategoryType
    {
        None,
        Alarm,
        Event,
        Preset,
        Input,
        Consumption
    }

    public interface IElementEdition
    {
        int Validate();
        void Submit();
        void Read();
        string LocalizedErrorMessage(int errorCode);
    }
}
