using System;
using System.Text.RegularExpressions;

namespace Wcct.SoftAP
{
    /// <summary>
    /// Common DFS method.
    /// </summary>
    public static class NetowrkValidation
    {
        #region Constants

        private const string NAME_PREFIX = "SoftAP";
        private const string NAME_PATTERN = @"^[a-zA-Z0-9_\-]+$";
        private const string PASSWORD_PATTERN = @"^[a-zA-Z0-9\s_~!@#%&,;:<>\.\*\-\+\=\|\{\}\?\'\\\$\(\)\^\/\`\[\]""]+$";

        #endregion

        /// <summary>
        /// Gets a random valid network name.
        /// </summary>
        /// <returns>The valid network name.</returns>
        public static string GetRandomValidNetworkName()
        {
            // A new Random per call is seeded from the clock, so calls in quick succession can
            // give the same name.
            var random = new Random();
            // Next(0, 99) has an exclusive upper bound, giving "SoftAP0" to "SoftAP98".
            return String.Format("{0}{1}", NAME_PREFIX, random.Next(0, 99));
        }


        /// <summary>
        /// Validates the name of the network.
        /// </summary>
        /// <param name="name">The network name.</param>
        /// <returns>
        /// True if network name is valid; otherwise, false.
        /// </returns>
        public static bool ValidateNetworkName(string name)
        {
            // Accepts 1 to 31 characters of letters, digits, underscore and hyphen; null or empty
            // is rejected.
            return (name != null &&
                    name.Length > 0 &&
                    name.Length < 32 &&
                    Regex.IsMatch(name, NAME_PATTERN));
        }

        /// <summary>
        /// Validates the network password.
        /// </summary>
        /// <param name="password">The network password.</param>
        /// <returns>
        /// True if network password valid; otherwise, false.
        /// </returns>
        public static bool ValidateNetworkPassword(string password)
        {
            // Needs at least 8 characters from the allowed set; there is no upper length limit
            // here.
            return (password != null &&
                    password.Length > 7 &&
                    Regex.IsMatch(password, PASSWORD_PATTERN));
        }
    }
}
