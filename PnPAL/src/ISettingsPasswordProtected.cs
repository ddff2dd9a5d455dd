namespace PnPAL
{
    /// <summary>
    /// Interface to password protected drivers
    /// </summary>
    public interface ISettingsPasswordProtected
    {
        /// <summary>
        /// Returns true if password is enabled on the device
        /// </summary>
        /// <returns></returns>
        bool IsPasswordEnabled();
        /// <summary>
        /// Returns true if meter password is correct
        /// </summary>
        /// <returns></returns>
        bool IsPasswordCorrect();
        /// <summary>
        /// Start password protected session on the device, this will be followed by set or get requests that are not allowed without the password
        /// </summary>
        /// <param name="password">The password to be sent to the device</param>
        void EnterPassword(int password);
        /// <summary>
        /// Start password protected session on the device, this will be followed by set or get requests that are not allowed without the password
        /// </summary>
        void StartProtectedSession();
        /// <summary>
        /// End password protected session on the device
        /// </summary>
        void EndProtectedSession();
    }
}
