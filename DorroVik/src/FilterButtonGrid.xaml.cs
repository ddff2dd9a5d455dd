/*
 * A grid holds text boxes for a minimum and a maximum amplitude filter and exposes them as raw
 * strings. Its button raises the bubbling Apply routed event, so an ancestor can handle Apply and
 * read Min and Max.
 */
using System.Windows;
using System.Windows.Controls;

namespace DorroVik
{
    public partial class FilterButtonGrid : Grid
	{
		#region Public Properties
		/// <summary>
		/// Returns the text as typed; no parsing or validation happens here.
		/// </summary>
		public string Max
		{
			get
			{
				return this.txtFilterAmplitudeMax.Text;
			}
			set
			{
				this.txtFilterAmplitudeMax.Text = value;
			}
		}

		public string Min
		{
			get
			{
				return this.txtFilterAmplitudeMin.Text;
			}
			set
			{
				this.txtFilterAmplitudeMin.Text = value;
			}
		}
		#endregion

		#region Routed events


		public static readonly RoutedEvent ApplyEvent = EventManager.RegisterRoutedEvent(
			"Apply", RoutingStrategy.Bubble,
			typeof(RoutedEventHandler), typeof(FilterButtonGrid));

		/// <summary>
		/// Apply custom filters
		/// </summary>
		public event RoutedEventHandler Apply
		{
			add { AddHandler(ApplyEvent, value); }
			remove { RemoveHandler(ApplyEvent, value); }
		}

		#endregion

		#region Constructors
		public FilterButtonGrid()
		{
			InitializeComponent();
		}
		#endregion

		#region private methods
		/// <summary>
		/// Hides the inherited name with a parameterless overload that builds the arguments for
		/// ApplyEvent.
		/// </summary>
		private void RaiseEvent()
		{
			RoutedEventArgs routedEventArgs = new RoutedEventArgs(ApplyEvent);
			RaiseEvent(routedEventArgs);
		}
		#endregion

		#region Event Handlers
		private void btnHarmonicApplyFilter_Click(object sender, RoutedEventArgs e)
		{
			RaiseEvent();
		}
		#endregion

		#region Private Fields
		#endregion
	}
}
