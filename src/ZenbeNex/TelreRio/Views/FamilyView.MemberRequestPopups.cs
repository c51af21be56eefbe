/*
 * Builds the family screen around a view model used as binding context, and turns taps on member
 * request lists into popups. Requests with a sender open a connect popup and others a code-entry
 * popup, both given the model's camera dimensions. Apply requests open a popup only when a sender
 * exists.
 */
using System;
using Rg.Plugins.Popup.Services;
using ZenbeNex.CrossPlatform;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.Services.DataTypes;
using ZenbeNex.TelreRio.ViewModels;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using ZXing.Common;
using ZXing.Mobile;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class FamilyView : AppContentView
    {
        FamilyViewModel Model { get; set; }

        public FamilyView ()
		{
            Model = new FamilyViewModel();

			InitializeComponent ();

            // Bindings declared in the XAML resolve against this model from here on.
            BindingContext = Model;

            SetupAppContentView(showAdMobBanner: true, needsScrollView: false);
        }

        void MemberRequestsView_Tapped(System.Object sender, MemberRequestResultEventArgs e)
        {
            if (e?.MemberRequest.Sender != null)
            {
                new ConnectPopupPage(e.MemberRequest, Model.CameraWidth, Model.CameraHeight).ShowInPopup();
            }
            else
            {
                new EnterCodePopupPage(e.MemberRequest, Model.CameraWidth, Model.CameraHeight).ShowInPopup();
            }
        }

        void MemberApplyRequestsView_Tapped(System.Object sender, MemberRequestResultEventArgs e)
        {
            // Apply requests without a sender are ignored, so the tap does nothing.
            if (e?.MemberRequest.Sender != null)
                new ApplyPopupPage(e.MemberRequest).ShowInPopup();
        }
    }
}
