/*
 * Declares two one-way bool bindable properties for the questionnaire view, plus a string
 * comparison that ignores case, treats null as empty and drops everything from the first '#'.
 */
using System.Linq;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public sealed partial class QuestionnaireView : ContentView
    {
        #region Bindables and INPC

        /// <summary>
        /// With OneWay as the default mode, bound values flow only from the source into this view.
        /// </summary>
        public static BindableProperty IsSwipeEnabledProperty =
            BindableProperty.Create(
                nameof(IsSwipeEnabled),
                typeof(bool),
                typeof(QuestionnaireView),
                defaultBindingMode: BindingMode.OneWay);
        public static BindableProperty IsScrollAnimatedProperty =
            BindableProperty.Create(
                nameof(IsScrollAnimated),
                typeof(bool),
                typeof(QuestionnaireView),
                defaultBindingMode: BindingMode.OneWay);

        #endregion

        internal static bool EqualsString(string first, string second)
        {
            // Treat null and empty string as equal.
            if (first is null)
                first = string.Empty;

            if (second is null)
                second = string.Empty;

            // Ignore any ID appended after '#'.
            if (first.Contains("#"))
                first = first.Split('#')[0];

            if (second.Contains("#"))
                second = second.Split('#')[0];

            // For example, "Page#3" and "page" reduce to "Page" and "page" and compare equal,
            // while null and "#x" both become empty and match.
            return first.Equals(second, System.StringComparison.OrdinalIgnoreCase);
        }
    }
}
