/*
 * Sets up the view's ClubProfileViewModel each time the view gets a parent, choosing nagging mode
 * from the hosting page's back-button setting and asking to return to MemberRoot only when
 * MemberRoot is not already the main page.
 */
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Views
{
    public partial class ClubProfileView : AppContentView
    {

        #region Constructors

        public ClubProfileView()
        {
            InitializeComponent();
        }

        #endregion

        #region Methods

        protected override void OnParentSet()
        {
            base.OnParentSet();

            // Edit the Nagging and MemberRoot properties based on where this view is being shown
            if (BindingContext is ClubProfileViewModel viewModel)
            {
                // A null parent page, or one that is not an AppContentPage, leaves IsNagging
                // false.
                viewModel.IsNagging = (ParentPage as AppContentPage)?.DisablePhysicalBackButton ?? false;
                viewModel.GoToMemberRootOnFinish = !(Application.Current.MainPage is MemberRoot);
            }
        }

        #endregion

    }
}
