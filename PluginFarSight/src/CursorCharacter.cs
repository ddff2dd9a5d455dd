/*
 * Base for objects that draw a text cursor at one character cell of an equipment's display layout.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;

namespace PluginFarSight
{
	public abstract class CursorCharacter
	{
		public abstract FrameworkElement BuildCursor(int cursorPosition, FarSightEquipmentBase FarsightDefinition);		
	}
}
