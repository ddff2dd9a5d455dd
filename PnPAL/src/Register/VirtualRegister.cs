namespace PnPAL.Register
{
    /// <summary>
    /// Register of the offline virtual meter: it only holds the value it is given.
    /// </summary>
    public class VirtualRegister : RegisterBase
    {
        public VirtualRegister(string key) : base(key)
        {
        }

        public override int? Value
        {
            get
            {
                return this.cachedValue;
            }
            set
            {
                if (value != this.cachedValue)
                {
                    this.cachedValue = value;
                    OnPropertyChanged("Value");
                }
            }
        }
    }
}
