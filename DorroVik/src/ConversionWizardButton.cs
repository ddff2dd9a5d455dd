using System.Windows;
using System.Windows.Media;

namespace DorroVik
{
	/// <summary>
	/// Holder for two attached properties, EquipmentImage and EquipmentName, set from XAML on any
	/// element. Both default to null, and the class itself is never instantiated.
	/// </summary>
	public class ConversionWizardButton
	{
		/// <summary>
		/// The equipment image property
		/// </summary>
		public static readonly DependencyProperty EquipmentImageProperty =
						DependencyProperty.RegisterAttached("EquipmentImage", typeof(ImageSource), typeof(ConversionWizardButton),
						new UIPropertyMetadata(null));

		/// <summary>
		/// Gets the equipment image.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		public static ImageSource GetEquipmentImage(DependencyObject obj)
		{
			// Returns null when the property was never set on obj.
			return (ImageSource)obj.GetValue(EquipmentImageProperty);
		}

		/// <summary>
		/// Sets the equipment image.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <param name="value">The value.</param>
		public static void SetEquipmentImage(DependencyObject obj, ImageSource value)
		{
			obj.SetValue(EquipmentImageProperty, value);
		}

		/// <summary>
		/// The equipment name property
		/// </summary>
		public static readonly DependencyProperty EquipmentNameProperty =
						DependencyProperty.RegisterAttached("EquipmentName", typeof(string), typeof(ConversionWizardButton),
						new UIPropertyMetadata(null));

		/// <summary>
		/// Gets the name of the equipment.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <returns></returns>
		public static string GetEquipmentName(DependencyObject obj)
		{
			// Returns null when the property was never set on obj.
			return (string)obj.GetValue(EquipmentNameProperty);
		}

		/// <summary>
		/// Sets the name of the equipment.
		/// </summary>
		/// <param name="obj">The obj.</param>
		/// <param name="value">The value.</param>
		public static void SetEquipmentName(DependencyObject obj, string value)
		{
			obj.SetValue(EquipmentNameProperty, value);
		}
	}
}
