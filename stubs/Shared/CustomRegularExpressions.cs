// Stand-in for the platform client's Shared.CustomRegularExpressions.
using System.Text.RegularExpressions;

namespace Shared
{
    public static class CustomRegularExpressions
    {
        /// <summary>
        /// True for a well-formed http or https URL.
        /// </summary>
        public static bool IsValidURL(string sURL)
        {
            return sURL != null && Regex.IsMatch(sURL, @"^https?://[A-Za-z0-9.-]+(:\d+)?(/\S*)?$", RegexOptions.IgnoreCase);
        }
    }
}
