/*
 * Modbus register for a legacy variant; it adds a legacy register type and holds the raw response
 * bytes.
 */
namespace PnPAL.Register
{
    public class RegVELLENOLegacy : ModbusRegister
    {
        public RegVELLENOLegacy(string key) : base(key)
        {
        }
        /// <summary>
        /// Tipo do registrador Legacy
        /// </summary>
        public RegisterLegacyType RLegacyType { get; set; }


        /// <summary>
        /// Receive response VELLENO legacy
        /// </summary>
        public byte[] Response { get; set; }

        /// <summary>
        /// A static public array shared by all instances; it lists six legacy register types in a
        /// fixed order.
        /// </summary>
        public static RegisterLegacyType[] rP300Type = new RegisterLegacyType[] { RegisterLegacyType.Coil, RegisterLegacyType.Holding, RegisterLegacyType.Input, RegisterLegacyType.Discrete, RegisterLegacyType.Func30, RegisterLegacyType.Func31 };
    }
}
