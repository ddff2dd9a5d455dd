/*
 * Event payload carrying a TimeOfUseSave, set once by the constructor and read-only outside it.
 */
using DorroVik.TimeOfUse.Serialization;
using System;

namespace DorroVik.DataView.Charts
{
	public class TimeOfUseChangedEventArgs : EventArgs
	{
		public TimeOfUseSave TimeOfUseInformation
		{
			get;
			private set;
		}

		public TimeOfUseChangedEventArgs(TimeOfUseSave sv)
		{
			TimeOfUseInformation = sv;
		}
	}
}
