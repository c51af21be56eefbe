using System.Threading.Tasks;
using Xamarin.Essentials;

namespace ZenbeNex.TelreRio.Helpers
{
    /// <summary>
    /// Only full internet access counts; local-only or constrained access reports false.
    /// </summary>
    public static class ConnectivityHelper
    {
        public static bool HasInternetAccess
            => Connectivity.NetworkAccess == NetworkAccess.Internet;

        /// <summary>
        /// Shows an alert with a single close button and no confirm action.
        /// </summary>
        public static Task ShowNoInternetAccessWarning()
        {
            return NavigationHelper
                .ShowAlertDialog(
                    "Internet",
                    "Provjerite internetsku vezu i pokušajte ponovo.",
                    StatusStates.Default,
                    null,
                    closeButtonText: "Zatvori");
        }
    }
}
