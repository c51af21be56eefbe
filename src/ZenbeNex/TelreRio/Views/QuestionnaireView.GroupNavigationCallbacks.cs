/*
 * Wires a questionnaire view model's navigation callbacks when it becomes the binding context, so
 * the view decides which group is current. A valid group submission moves on to the following
 * group after a short delay. Validating the final group triggers the view model's completion
 * callback, and a back request steps to the preceding group. All three find groups by their
 * position in the view model's Groups list. List taps are cleared at once, so rows don't stay
 * selected.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views {
    public sealed partial class QuestionnaireView : ContentView {
        #region -- Subclasses --
        // Classes ------------------------------------------------------------------------------------------------------
        #region -- Enums --
        // Enums --------------------------------------------------------------------------------------------------------
        #endregion
        #region -- Private Methods --
        // Methods ------------------------------------
        // ---- ---- ---- ---- ---- ---- ---- ---- ----
        // OnBindingContextChanged ------------------------------------
        protected override void OnBindingContextChanged () {
            base.OnBindingContextChanged ();

            // Any other binding context, including null, leaves the callbacks unset. Each change
            // to a QuestionnaireViewModel assigns them anew, and the closures keep that view
            // model.
            if (BindingContext is not QuestionnaireViewModel)
                return;

            var questionnaireViewModel = (QuestionnaireViewModel)BindingContext;
            // Moves forward only when the submitted group is valid and not last. With three
            // groups, submitting the one at index 1 selects index 2, while submitting index 2
            // changes nothing.
            questionnaireViewModel.OnGroupSubmittedCallback = (string groupId, bool isValid) => {
                if (!isValid)
                    return;

                int? nextGroupIndex = null;
                // Takes the first group whose Id matches; an unknown id yields null and no move.
                var currentGroup = questionnaireViewModel.Groups.Where ((groupViewModel, i) => groupViewModel.Id == groupId)?.FirstOrDefault ();
                if (currentGroup != null) {
                    var currentIndex = questionnaireViewModel.Groups.IndexOf (currentGroup);
                    if (currentIndex != null && currentIndex < (questionnaireViewModel.Groups.Count - 1))
                        nextGroupIndex = currentIndex + 1;
                }

                if (nextGroupIndex != null)
                    Device.InvokeOnMainThreadAsync (async () => {
                        await Task.Delay (250);
                        questionnaireViewModel.CurrentGroup = questionnaireViewModel.Groups [(int)nextGroupIndex];
                    });
            };
            // Completion is signalled only when the validated group is the last one, and only if
            // OnCompletedCallback is set.
            questionnaireViewModel.OnGroupValidationCallback = (string groupId) => {
                var currentGroup = questionnaireViewModel.Groups.Where ((groupViewModel, i) => groupViewModel.Id == groupId)?.FirstOrDefault ();
                if (currentGroup != null) {
                    var currentIndex = questionnaireViewModel.Groups.IndexOf (currentGroup);
                    if (currentIndex != null && currentIndex == (questionnaireViewModel.Groups.Count - 1)) {
                        questionnaireViewModel.OnCompletedCallback?.Invoke ();
                    }
                }

            };
            questionnaireViewModel.OnPreviousGroupCallback = () => {
                // Works from CurrentGroup rather than an id. With fewer than two groups, or when
                // the current group is first or absent, nothing changes.
                if (questionnaireViewModel.Groups.Count < 2)
                    return;

                int? previousGroupIndex = null;
                var currentGroup = questionnaireViewModel.CurrentGroup;
                if (currentGroup != null) {
                    var currentIndex = questionnaireViewModel.Groups.IndexOf (currentGroup);
                    if (currentIndex != null && currentIndex >= 1)
                        previousGroupIndex = currentIndex - 1;
                }

                if (previousGroupIndex != null)
                    questionnaireViewModel.CurrentGroup = questionnaireViewModel.Groups [(int)previousGroupIndex];
            };
        }


        #endregion
        #region -- Public methods --
        // Methods ------------------------------------
        #region -- Event Handling --
        // Events -------------------------------------
        // ---- ---- ---- ---- ---- ---- ---- ---- ----
        // OnItemSelected ------------------------------------
        public void OnItemSelected (object sender, SelectedItemChangedEventArgs e) {
            // Setting SelectedItem to null below raises this handler again with a null item, and
            // this return ends that second call.
            if (e.SelectedItem == null)
                return;

            var list = (ListView)sender;
            // Clearing the selection lets the same row be tapped again.
            list.SelectedItem = null;
        }
        #endregion
        #endregion
        #endregion
        #region -- Constructors --
        // Constructors -------------------------------
        public QuestionnaireView () {
            // Loads the XAML-declared layout before the view is used.
            InitializeComponent ();
        }
        #endregion
    }
}
