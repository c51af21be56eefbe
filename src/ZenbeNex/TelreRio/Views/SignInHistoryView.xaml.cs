/*
 * Builds a view whose layout comes entirely from its paired XAML markup.
 */
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
    public partial class SignInHistoryView : Controls.AppContentView
    {
        /// <summary>
        /// Named XAML elements stay null until InitializeComponent runs.
        /// </summary>
        public SignInHistoryView() => InitializeComponent();
    }
}
