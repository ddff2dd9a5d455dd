/*
 * Fills each value from the meter's register of the same name, calling Invalidate on the register
 * before reading it. Names with no register get 0 instead of keeping an old value.
 */
namespace DorroVik.Instantanea.TrianglePower
{
    public class PowerIMS : Power
    {
        public override void UpdateTargets(Core.Meter equip)
        {
            foreach (PowerValue value in Values)
            {
                if (equip.Registers.ContainsKey(value.RegisterName))
                {
                    equip.Registers[value.RegisterName].Invalidate();
                    value.Value = equip.Registers[value.RegisterName].Value;
                }
                else
                    value.Value = 0;
            }
        }
    }
}
