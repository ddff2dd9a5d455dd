/*
 * Holds a write-only StatusMessage. Each assignment stores the value and raises
 * StatusMessageChanged with an InstalationStatusEventArgs carrying it, even when the value is
 * unchanged. The event is the only way to read the message.
 */
namespace DorroVik.mobileApp
{
	using System;
		public class MobileInstalationModel
		{
		   public delegate void InstalationStatusHandler(object sender, InstalationStatusEventArgs e);
		   public event InstalationStatusHandler StatusMessageChanged;
		   
		   private object _StatusMessage;
		   public object StatusMessage
		   {
			   set 
			   { 
				   _StatusMessage = value; 
				   OnStatusMessageChanged(); 
			   }
		   }
		   
	       protected void OnStatusMessageChanged()
		   {
		       // With no subscribers, the assignment only stores the value.
		       if (StatusMessageChanged != null)
			       StatusMessageChanged(this, new InstalationStatusEventArgs(_StatusMessage));
		   }
		}
		
		/// <summary>
		/// Carries the message, which cannot be changed after construction.
		/// </summary>
		public class InstalationStatusEventArgs : EventArgs
		{
		   private object _statusMessage;

		   public InstalationStatusEventArgs(object statusMessage)
		   {
			   _statusMessage = statusMessage;
		   }

		   public object StatusMessage
		   {
			   get
			   {
				   return _statusMessage;
			   }
		   }
		}
}
