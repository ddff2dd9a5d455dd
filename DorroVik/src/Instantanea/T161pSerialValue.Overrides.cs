namespace DorroVik.Instantanea
{
    public partial class T161pSerialValue
    {
        protected override Grandeza DoSpecificClone()
        {
            return new T161pSerialValue();
        }

        public override object ValueAsObject
        {
            get { return Value; }
        }

        /// <summary>
        /// The serial is text, so it has no hex form.
        /// </summary>
        public override int? ValueAsHex
        {
            get { return default(int?); }
        }

        public override int? DefaultValueAsHex
        {
            get { return default(int?); }
        }
    }
}
