/*
 * Decides whether a signed-in member may carry on, or must first be prompted to change the
 * password, update the profile, or complete a club profile. AcquirePass returns true to let the
 * caller continue, and false when it has shown a dialog. A dismissal counter and a timestamp in
 * Preferences allow a postponed prompt to be skipped for 1440 minutes. After three postponements,
 * prompts can no longer be postponed. The in-memory _isNagging flag keeps a second prompt from
 * opening while one is shown. It is cleared by the dialog callbacks, by early exits, or by the
 * sign-out message.
 */
using MiriRo.ServiceClients;
using MiriRo.ServiceClients.Models;
using System;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Controls;
using Xamarin.Essentials;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Helpers
{
    public static class NaggingHelper
    {
        //
        // PREFERENCES KEYS
        //
        private const string PREF_DISMISS_COUNTER_KEY = "NaggingHelper.DismissCounter";
        /// <summary>
        /// The counter persists across restarts and grows by one on each press of the postpone
        /// button.
        /// </summary>
        private const string PREF_LAST_DISMISS_STAMP_KEY = "NaggingHelper.LastDismissStamp";

        //
        // MAGIC NUMBERS
        //
        private const int DISMISS_TRESHOLD = 3;
        /// <summary>
        /// A dismissable prompt is skipped if the last postponement happened fewer than this many
        /// minutes ago.
        /// </summary>
        private const int NAG_FREQUENCY_MINUTES = 1440; // 24 hours

        //
        // CONTEXTS
        //
        private static readonly IMemberServicesClient _memberServices = DependencyServiceHelper.MemberServicesClient;
        /// <summary>
        /// Set when AcquirePass starts a check. It is not cleared when AcquirePass returns false.
        /// While a dialog waits for its callback, every further call returns true at once.
        /// </summary>
        private static bool _isNagging = false;

        //
        // PROPERTIES
        //
        private static bool IsDismissTresholdReached => DismissCounter >= DISMISS_TRESHOLD;
        private static DateTime LastDismissStamp
        {
            // Same ticks storage as the counter. A missing value reads as DateTime.MinValue, so
            // the elapsed minutes are huge and no prompt is suppressed.
            get => new DateTime(Preferences.Get(PREF_LAST_DISMISS_STAMP_KEY, 0L));
            set => Preferences.Set(PREF_LAST_DISMISS_STAMP_KEY, value.Ticks);
        }
        private static int DismissCounter
        {
            get => Preferences.Get(PREF_DISMISS_COUNTER_KEY, 0);
            set => Preferences.Set(PREF_DISMISS_COUNTER_KEY, value);
        }
        /// <summary>
        /// Kept in memory only. It starts at DateTime.MinValue, so the first AcquirePass loads the
        /// club.
        /// </summary>
        private static DateTime LastClubModelSync { get; set; }
        /// <summary>
        /// For example, a club loaded at 12:00 is reused at 12:04 and loaded again at 12:06.
        /// </summary>
        private static bool IsClubModelSynced => (DateTime.Now - LastClubModelSync).TotalMinutes < 5;
        /// <summary>
        /// Null means there is no club whose profile needs completing, so the club prompt is
        /// skipped.
        /// </summary>
        private static ClubModel ClubModel { get; set; }

        /// <summary>
        /// The club loaded for a member who signs out is not the next member's, so it is loaded
        /// again; a prompt still open at sign-out (a refused call signs out at once) goes with him.
        /// </summary>
        static NaggingHelper()
        {
            MessagingCenter.Subscribe<Application>(typeof(NaggingHelper), "MEMBER_SIGNED_OUT", _ =>
            {
                // ClubModel is left as it is until LoadClub assigns it again.
                LastClubModelSync = DateTime.MinValue;
                _isNagging = false;
            });
        }

        //
        // METHODS
        //
        public static async Task LoadClub()
        {
            // When offline, both ClubModel and the sync stamp stay unchanged.
            if (!ConnectivityHelper.HasInternetAccess)
                return;

            // Takes the first club that is eligible, matches the ClubsHelper type and status
            // filters, and is not Active for the member. It must also lack at least one of
            // mandatory data, term agreement or privacy agreement; a null flag counts as missing,
            // since only true passes. A null response becomes an empty array, which gives null.
            ClubModel = ((await _memberServices.MemberClubsAsync(AuthenticationContext.ApiMemberId))?.membershipClubs
                ?? Array.Empty<ClubModel>())
                    .Where(x => x.eligible == true)
                    .Where(x => x.clubBasicData?.clubType?.clubTypeId == ClubsHelper.FILTER_CLUB_TYPE_ID)
                    .Where(x => x.clubBasicData?.status?.statusId == ClubsHelper.FILTER_CLUB_STATUS_ID)
                    .Where(x => x.status?.statusId != (int)MemberClubStatuses.Active)
                    .Where(x => x.haveMandatoryData != true || x.termAgreement != true || x.privacyAgreement != true)
                    .FirstOrDefault();

            // The stamp is set even when no club matched, so a null result is also reused for 5
            // minutes. If MemberClubsAsync throws, the stamp is not reached.
            LastClubModelSync = DateTime.Now;
        }
        /// <summary>
        /// Called on postpone. The new stamp starts a fresh 1440-minute quiet period.
        /// </summary>
        private static void IncrementDismissCounter()
        {
            DismissCounter++;
            LastDismissStamp = DateTime.Now;
        }
        /// <summary>
        /// Called on confirm. The counter is kept, but the quiet period ends, so the next
        /// dismissable call may prompt again at once.
        /// </summary>
        private static void ResetDismissTimestamp()
        {
            LastDismissStamp = DateTime.MinValue;
        }
        /// <summary>
        /// Used only when nothing remains to ask, so later postponements count from zero.
        /// </summary>
        private static void ResetDismissCounter()
        {
            DismissCounter = 0;
            LastDismissStamp = DateTime.MinValue;
        }
        /// <summary>
        /// Returns true without prompting when signed out, offline, or while another prompt is
        /// pending, so callers are never blocked in those cases.
        /// </summary>
        public static async Task<bool> AcquirePass(bool allowDismiss = false)
        {
            //
            // Skip if not authenticated
            //
            if (!AuthenticationContext.IsAuthenticated)
                return true;

            if (!ConnectivityHelper.HasInternetAccess)
                return true;

            //
            // Remote scope isolation
            //
            if (_isNagging)
                return true;

            _isNagging = true;

            //
            // Check dismiss treshold
            //
            allowDismiss &= !IsDismissTresholdReached;

            //
            // Check if user wants nag
            //
            if (allowDismiss && (DateTime.Now - LastDismissStamp).TotalMinutes < NAG_FREQUENCY_MINUTES)
            {
                _isNagging = false;
                return true;
            }

            //
            // Load requirements
            //
            try
            {
                // Member data is loaded when there is no member or it is not synced. Any load
                // failure lets the caller continue rather than prompting with stale data.
                if (!(AuthenticationContext.CurrentMember?.IsSynced ?? false))
                    await AuthenticationContext.LoadMemberBasicData();

                if (!IsClubModelSynced)
                    await LoadClub();
            }
            catch (Exception ex)
            {
                await ExceptionHelper.TryHandleAsync(ex);
                _isNagging = false;
                return true;
            }

            //
            // Check for needed data
            //
            if (AuthenticationContext.CurrentMember != null)
            {
                // Change password
                if (AuthenticationContext.CurrentMember.RequirePasswordChange)
                {
                    // The confirm dialog offers a postpone button. Its callback records the choice
                    // and clears _isNagging, while AcquirePass itself returns false right after
                    // showing it.
                    if (allowDismiss)
                    {
                        await NavigationHelper.ShowConfirmDialog(
                            "Istekla lozinka",
                            "Vaša lozinka je istekla i potrebno ju je promijeniti.",
                            async (confirmed) =>
                            {
                                await NavigationHelper.HideModal(false);

                                if (confirmed)
                                {
                                    AnalyticsHelper.TrySendEvent("missing_data", "edit", "context={0}", "change_password");
                                    await NavigationHelper.GoToRouteModalAsync("change_password");

                                    ResetDismissTimestamp();
                                }
                                else
                                {
                                    AnalyticsHelper.TrySendEvent("missing_data", "postpone", "context={0}", "change_password");
                                    IncrementDismissCounter();
                                }

                                _isNagging = false;
                            },
                            true,
                            "Promijeni lozinku",
                            "Kasnije");
                    }
                    else
                    {
                        // The alert has only the edit button. No postpone option is given, and the
                        // dismissal counter stays untouched.
                        await NavigationHelper.ShowAlertDialog(
                            "Istekla lozinka",
                            "Vaša lozinka je istekla i potrebno ju je promijeniti.",
                            StatusStates.Default,
                            async () =>
                            {
                                AnalyticsHelper.TrySendEvent("missing_data", "edit", "context={0}", "change_password");

                                await NavigationHelper.HideModal(false);
                                await NavigationHelper.GoToRouteModalAsync("change_password");

                                _isNagging = false;
                            },
                            true,
                            "Promijeni lozinku");
                    }

                    return false;
                }

                // Update profile
                if (AuthenticationContext.CurrentMember.RequireProfileUpdate)
                {
                    if (allowDismiss)
                    {
                        await NavigationHelper.ShowConfirmDialog(
                            "Vaš profil",
                            "Molimo, dopunite profil.",
                            async (confirmed) =>
                            {
                                await NavigationHelper.HideModal(false);

                                if (confirmed)
                                {
                                    AnalyticsHelper.TrySendEvent("missing_data", "edit", "context={0}", "my_profile");

                                    await NavigationHelper.GoToRouteModalAsync("profile");

                                    ResetDismissTimestamp();
                                }
                                else
                                {
                                    AnalyticsHelper.TrySendEvent("missing_data", "postpone", "context={0}", "my_profile");

                                    IncrementDismissCounter();
                                }

                                _isNagging = false;
                            },
                            true,
                            "Uredi profil",
                            "Kasnije");
                    }
                    else
                    {
                        await NavigationHelper.ShowAlertDialog(
                            "Vaš profil",
                            "Molimo, dopunite profil.",
                            StatusStates.Default,
                            async () =>
                            {
                                AnalyticsHelper.TrySendEvent("missing_data", "edit", "context={0}", "my_profile");

                                await NavigationHelper.HideModal(false);
                                await NavigationHelper.GoToRouteModalAsync("profile");

                                _isNagging = false;
                            },
                            true,
                            "Uredi profil");
                    }

                    return false;
                }
            }

            // Update club profile
            if (ClubModel != null)
            {
                // The club prompt follows the same pattern, using the club's name as the title or
                // "Klub" when there is none.
                if (allowDismiss)
                {
                    await NavigationHelper.ShowConfirmDialog(
                        ClubModel.clubBasicData?.name ?? "Klub",
                        "Molimo, dopunite profil.",
                        async (confirmed) =>
                        {
                            await NavigationHelper.HideModal(false);

                            if (confirmed)
                            {
                                // The callback reads the static ClubModel when it runs, not when
                                // the dialog was shown.
                                AnalyticsHelper.TrySendEvent("missing_data", "edit", "club_id={0}", ClubModel.clubBasicData?.clubId?.ToString());

                                await NavigationHelper.GoToRouteModalAsync("club_profile", ClubsHelper.PrepareClubViewModel(ClubModel));

                                ResetDismissTimestamp();
                            }
                            else
                            {
                                AnalyticsHelper.TrySendEvent("missing_data", "postpone", "club_id={0}", ClubModel.clubBasicData?.clubId?.ToString());

                                IncrementDismissCounter();
                            }

                            _isNagging = false;
                        },
                        true,
                        "Uredi profil",
                        "Kasnije");
                }
                else
                {
                    await NavigationHelper.ShowAlertDialog(
                        ClubModel.clubBasicData?.name ?? "Klub",
                        "Molimo, dopunite profil.",
                        StatusStates.Default,
                        async () =>
                        {
                            AnalyticsHelper.TrySendEvent("missing_data", "edit", "club_id={0}", ClubModel.clubBasicData?.clubId?.ToString());

                            await NavigationHelper.HideModal(false);

                            await NavigationHelper.GoToRouteModalAsync("club_profile", ClubsHelper.PrepareClubViewModel(ClubModel));

                            _isNagging = false;
                        },
                        true,
                        "Uredi profil");
                }

                return false;
            }

            // Reached only when no prompt was needed. Clearing the counter and timestamp here
            // resets the postponement history.
            ResetDismissCounter();
            _isNagging = false;
            return true;
        }
    }
}
