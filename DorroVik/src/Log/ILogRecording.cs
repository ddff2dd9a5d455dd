namespace DorroVik.Log {
    using System;
    using System.Windows.Data;
    using System.Linq;

    /// <summary>
    /// Interface for interactive log recording devices (those displaying a status on the front panel, such as Impedys and FIXED devices)
    /// </summary>
    [System.Reflection.Obfuscation(Feature = "renaming")]
    public interface ILogRecording {
        /// <summary>
        /// Gets or sets the status of the area being recorded on the device
        /// </summary>
        /// <remarks>
        /// The status is simply an integer, and its meaning is dependant on the device type.
        /// <br/>
        /// The values comprehended by each device are described in the PQDIF specification.
        /// </remarks>
        [System.Reflection.Obfuscation(Feature = "renaming")]
        int Status { get; set; }

        /// <summary>
        /// Checks if the device is able to format the internal memory
        /// </summary>
        [System.Reflection.Obfuscation(Feature = "renaming")]
        bool CanFormat { get; }

        /// <summary>
        /// Starts logging the electrical parameters on the connected device
        /// </summary>
        /// <param name="areaname">the area name to be stored in the area header</param>
        void Start(string areaname);

        /// <summary>
        /// Pauses the logging on the connected device
        /// </summary>
        void Pause();

        /// <summary>
        /// Stops logging on the connected device
        /// </summary>
        void Stop();

        /// <summary>
        /// Formats the internal meory of the device
        /// </summary>
        void Format();

        /// <summary>
        /// Checks if the memory format was successful
        /// </summary>
        /// <returns><c>true</c> if successful, <c>false</c> otherwise</returns>
        /// <remarks>
        /// Some device types do not answer the Memory Format command. In this case, this method
        /// should always return <c>true</c>
        /// </remarks>
        bool FormatSuccessful();

        /// <summary>
        /// Gets a value indicating whether the start method shoul request the area name from the user
        /// </summary>
        bool RequestAreaName { get; }

        /// <summary>
        /// Gets the converter to be used in views displaying <see cref="Status"/>
        /// </summary>
        IMultiValueConverter Converter { get; }

        /// <summary>
        /// Gets the converter to be used in views displaying the name of the area currently being recorded.
        /// </summary>
        /// <remarks>
        /// This converter is suitable to be used when the recording stops, but the name is still being displayed.
        /// The returned values are the same as they would be in the <see cref="Converter"/> property, so it can be used if preferred.
        /// </remarks>
        IValueConverter NameConverter { get; }
    }
}
