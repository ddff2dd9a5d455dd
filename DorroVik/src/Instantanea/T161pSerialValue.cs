/*
 * A quantity that holds a text value from the device and shows it as is, or as "---" when it is
 * absent.
 */
namespace DorroVik.Instantanea
{
    using PnPAL;
    using System;

    public partial class T161pSerialValue : Grandeza
    {
        public string Value
        {
            get;
            set;
        }

        #region Inherited

        public override string ValueAsString
        {
            get
            {
                if (Value == null || String.IsNullOrEmpty(Value)) 
                    return "---";
                else
                    return Value;
            }
        }

        public override void UpdateValue(object value)
        {
            // Accepts null or a string, and any other type throws InvalidCastException; a null
            // value later displays as "---".
            Value = (string)value;
            OnPropertyChanged("ValueAsString");
        }



        #endregion
    }
}
