/*
 * Register belonging to a ModbusBlock.
 */
namespace PnPAL.Register
{
    public class ModbusBlockRegister : ModbusRegister
    {
        public ModbusBlock ParentBlock { get; private set; }

        public override int? Value
        {
            get
            {
                // With nothing cached, one fetch loads every register of the parent block
                // together; the base getter then applies its byte or bit extraction.
                if (this.cachedValue == null)
                    this.Fetch(this.ParentBlock.Registers.Values);

                return base.Value;
            }
            set
            {
                base.Value = value;
            }
        }

        public ModbusBlockRegister(string Key, ModbusBlock block) : base(Key)
        {
            this.ParentBlock = block;
        }
    }
}
