using Wcct.Infrastructure;

namespace Wcct.SoftAP
{
    /// <summary>
    /// Settings of DFS
    /// </summary>
    internal class Settings
    {
        #region Constants

        /// <summary>
        /// Keys for the stored values; changing them leaves values saved under the old keys unread.
        /// </summary>
        private const string AP_NAME = "APName";
        private const string PASSWORD = "Password";

        #endregion

        /// <summary>
        /// Gets or sets the value of the AP name.
        /// </summary>
        public static string APName
        {
            get
            {
                // Returns an empty string when nothing has been saved yet.
                return
                    ConfigurationSettings.Default.GetValueByKey(AP_NAME, string.Empty);
            }
            set
            {
                ConfigurationSettings.Default.SetValueByKey(AP_NAME, value);
            }
        }

        /// <summary>
        /// Gets or sets the value of the password.
        /// </summary>
        public static string Password
        {
            get
            {
                return
                    ConfigurationSettings.Default.GetValueByKey(PASSWORD, string.Empty);
            }
            set
            {
                // The password is saved through the same settings store as the name.
                ConfigurationSettings.Default.SetValueByKey(PASSWORD, value);
            }
        }
    }
}
