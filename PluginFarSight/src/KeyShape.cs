/*
 * Key outline shapes, either square or round.
 */
namespace PluginFarSight
{
	public enum KeyShape:int
	{
		Square,
		Round
	}
}
