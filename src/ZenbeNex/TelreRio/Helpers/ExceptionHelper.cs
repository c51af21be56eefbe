/*
 * Handles exceptions centrally. Every exception is logged to the Firebase logger, and an
 * unauthorized service error sends the user back to the guest root. Service and HTTP failures are
 * turned into a toast or an alert unless a popup is already showing. Other exception types are
 * only logged.
 */
using MiriRo.ServiceClients.Exceptions;
using MiriRo.ServiceClients.Models;
using System;
using System.Net.Http;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class ExceptionHelper
    {
        /// <summary>
        /// Resolved once, when the class initializes, through DependencyServiceHelper.
        /// </summary>
        private static readonly IFirebaseLogger _firebaseLogger = DependencyServiceHelper.FirebaseLogger;

        public static void Log(Exception ex)
        {
            _firebaseLogger.LogException(ex);
        }

        public static async Task TryHandleAsync(Exception ex)
        {
            Log(ex);

            // Handled before any notification is resolved, so no message is shown for it.
            if (ex is ServiceClientUnauthorizedException)
            {
                await NavigationHelper.GoToGuestRoot(false);

                return;
            }

            var notification = ResolveNotification(ex);
            if (!(notification is null))
            {
                // The status element is discarded; both dialogs use StatusStates.Default.
                var (title, message, _, showAsToast) = notification.Value;

                // Runs even when the popup check below suppresses the notification.
                await NavigationHelper.HideLoadingDialog(true);

                if (!NavigationHelper.IsInPopupState)
                {
                    if (showAsToast)
                    {
                        await NavigationHelper
                            .ShowToastDialog(
                                message,
                                StatusStates.Default,
                                autoDismissAfter: 2_000,
                                true);
                    }
                    else
                    {
                        await NavigationHelper
                            .ShowAlertDialog(
                                title,
                                message,
                                StatusStates.Default,
                                null,
                                closeButtonText: "Zatvori");
                    }
                }
            }
        }

        private static (string title, string message, StatusStates status, bool showAsToast)? ResolveNotification(Exception ex)
        {
            // Error codes "404 Not Found" and "20083" show as a toast; any other code, or none,
            // shows as an alert with the fixed failure title and the service's message.
            if (ex is ServiceClientExceptionBase<ErrorModel> sc)
            {
                bool showAsToast = false;

                switch (sc.ErrorMessage?.code)
                {
                    case "404 Not Found":
                        showAsToast = true;
                        break;

                    case "20083":
                        showAsToast = true;
                        break;

                    default:
                        break;
                }

                return (
                   "Akcija neuspješna",
                   sc.ErrorMessage?.message,
                   StatusStates.Warning,
                   showAsToast
               );
            }

            // Network-level failures always use a toast with a fixed retry message.
            if (ex is HttpRequestException)
            {
                return (
                    "Akcija neuspješna",
                    "Usluga je trenutno nedostupna, molimo pokušajte ponovo.",
                    StatusStates.Error,
                    true
                );
            }

            // Null tells TryHandleAsync to show nothing beyond logging.
            return null;
        }
    }
}
