/*
 * Wires the commands of a FamilyViewModel to screens and server calls when the first binding
 * context arrives. The request command opens a member request form, the receive command opens a QR
 * scanner whose result is matched to a business member card, and approve, reject and confirm send
 * a response through MemberRequestHelper.RespondToMemberRequest inside RunTask. Shared data comes
 * from Settings.User and the bound view model, which each handler reads again by casting
 * BindingContext. After a successful action, most handlers re-run SelectCategoryCommand with
 * CurrentCategory to reload the shown list.
 */
using System;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Portable.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Portable;
using ZenbeNex.TelreRio.Controls;
using System.Linq;
using ZXing.Net.Mobile.Forms;

namespace ZenbeNex.TelreRio.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class FamilyView : AppContentView
	{
		public FamilyView()
		{
			InitializeComponent();
		}

		private bool contextWired;

		protected override void OnBindingContextChanged()
		{
			// A flag records the first wiring so the commands are wired and Initialize runs only when
			// the first binding context arrives. A later change of context is not wired again.
			bool firstTime = !this.contextWired;

			base.OnBindingContextChanged();

			if (this.BindingContext is FamilyViewModel childModel && firstTime)
			{
				this.contextWired = true;

				childModel.ShowMemberRequestCommand = new Command(
					async () => await this.RootController.PushControl(
						new MemberRequestView
						{
							BindingContext = new MemberRequestViewModel { Sender = Settings.User.Member },
							virtualBrand = this.virtualBrand
						})
					);

				childModel.RequestCommand = new Command<MemberViewModel>(
					async (reciever) => await this.RequestExecuted(reciever)
					);

				childModel.RejectCommand = new Command<MemboCategoryItemViewModel>(
					async (request) => await this.RejectOrCancel(request)
				);

				childModel.ApproveCommand = new Command<MemboCategoryItemViewModel>(
					async (request) => await this.ApproveExecuted(request)
				);

				childModel.ConfirmPreference = new Command<MemboCategoryItemViewModel>(
					async (request) => await this.ConfirmPreferenceExecuted(request)
				);

				childModel.ReceiveCommand = new Command<object>(
					async (item) => await this.ReceiveExecuted(item)
					);

				// Initialize is called only after every command is assigned, so the view model
				// starts with all of them set.
				childModel.Initialize();
			}
		}

		private async Task RequestExecuted(MemberViewModel reciever)
		{
			// The current user's member is the sender, and the tapped member, which may be null,
			// is the receiver.
			var model = new MemberRequestViewModel()
			{
				Reciever = reciever,
				Sender = Settings.User.Member,
			};

			// The second argument is true only when no receiver was given.
			var view = new MemberRequestView(model, reciever == null)
			{
				BindingContext = model,
				virtualBrand = this.virtualBrand
			};

			var nav = this.RootController.Current as NavEx;

			// The list is reloaded after the modal closes only if the form reports Success and a
			// category is selected.
			view.Closed += (sender, args) =>
			{
				if (view.Success)
				{
					if ((this.BindingContext as FamilyViewModel).CurrentCategory != null)
						(this.BindingContext as FamilyViewModel).SelectCategoryCommand.Execute((this.BindingContext as FamilyViewModel).CurrentCategory);
				}
			};

			await nav.PushControlModal(view);
		}

		private async Task ReceiveExecuted(object item)
		{
			// A null item does nothing. Otherwise it is attached to the scanner as its Model.
			if (item != null)
			{
				ZXingScannerPage scanPage = null;

				scanPage = new ZXingScannerPage(null, ZXing.BarcodeFormat.QR_CODE, null, null, virtualBrand)
				{
					Model = item
				};

				scanPage.OnScanResult += (result) =>
				{
					// The scan callback hands its work to a background task. Every UI change below
					// is sent back through Device.BeginInvokeOnMainThread.
					Task.Run(async () =>
					{
						// Scans that don't match the request prefix, or that parse to empty
						// command text, are ignored and the scanner stays open.
						if (result.Match(Links.Route.RequestPrefix.FormatWith("x")))
						{
							var route = Links.Route.Parse(result);

							if (route.CommandText.HasValue())
							{
								var setting = new SettingsItem { Data = result, DateOfPost = DateTime.Now };
								var success = true;

								// Search the family member list for matching codeformatted card number
								var foundmember = (from fm in Settings.User.Business.Members
												   where fm.CardCodeFormatted == RequestHelper.CleanCard(route.CommandText)
												   select fm).FirstOrDefault();

								// The initial true is overwritten here, so the outcome depends
								// only on Validate for a model whose receiver is the found member
								// or null.
								success = new MemberRequestViewModel() { Reciever = foundmember }.Validate();

								Device.BeginInvokeOnMainThread(() =>
								{
									// On success the raw scan text is stored with the current time
									// before the list is reloaded.
									if (success)
									{
										Settings.Data.AddSettingsItem(setting);
										(this.BindingContext as FamilyViewModel).SelectCategoryCommand.Execute((this.BindingContext as FamilyViewModel).CurrentCategory);
									}

									// The scanner is dismissed on both outcomes before the
									// matching popup is shown.
									scanPage.Dismiss();

									if (success)
										(this.RootController as RootController).ShowPopup(new AlertView(MessageHelper.Success));
									else
										(this.RootController as RootController).ShowPopup(new AlertView(MessageHelper.InvalidSharingCode));
								});
							}
						}
					});
				};

				await (this.RootController as RootController).PushControlModal(scanPage);
			}
		}

		private async Task RejectOrCancel(MemboCategoryItemViewModel request)
		{
			// IsOutGoing picks the wording: outgoing requests are cancelled and incoming ones are
			// rejected. Both send the Rejected option.
			await this.RunTask(
				waitMessage: request.IsOutGoing ? "Waiting to cancel...please wait..." : "Waiting to reject...please wait...",
				task: async () =>
				{
					return await MemberRequestHelper.RespondToMemberRequest(request.RequestKey, MemberRequestOptions.Rejected);
				},
				success: async (result) =>
				{
					// A null or unsuccessful result shows the Processing popup instead of a
					// confirmation.
					if (result != null && result.Success)
					{
						var message = request.IsOutGoing ? "Member request was cancelled." : "Member request was rejected";

						this.Alert(message, $"{Settings.User.Profile.Firstname}: {message}", clearPage: true);

						if ((this.BindingContext as FamilyViewModel).CurrentCategory != null)
							(this.BindingContext as FamilyViewModel).SelectCategoryCommand.Execute((this.BindingContext as FamilyViewModel).CurrentCategory);
					}
					else
					{
						this.RootController.Popup(MessageHelper.Processing);
					}
				});
		}

		private async Task ApproveExecuted(MemboCategoryItemViewModel request)
		{
			// On success it alerts, broadcasts RefreshAccountItem, pops the current NavEx if there
			// is one, and then reloads the selected category.
			await this.RunTask(
				waitMessage: "Waiting to approve...please wait...",
				task: async () =>
				{
					return await MemberRequestHelper.RespondToMemberRequest(request.RequestKey, MemberRequestOptions.Approved);
				},
				success: async (result) =>
				{
					if (result != null && result.Success)
					{
						this.Alert("Family member approved.", clearPage: true);

						MessagingCenter.Send<object>(this, Commands.RefreshAccountItem);

						if (this.RootController.Current is NavEx navEx)
							navEx.Pop();

						if ((this.BindingContext as FamilyViewModel).CurrentCategory != null)
							(this.BindingContext as FamilyViewModel).SelectCategoryCommand.Execute((this.BindingContext as FamilyViewModel).CurrentCategory);
					}
					else
					{
						this.RootController.Popup(MessageHelper.Processing);
					}
				});
		}

		private async Task ConfirmPreferenceExecuted(MemboCategoryItemViewModel request)
		{
			// Sends the same Approved option as approval. It shows a message only for outgoing
			// requests or requests to a family member, and it does not reload the list.
			await this.RunTask(
				waitMessage: "Confirming loyalty point preference...please wait...",
				task: async () =>
				{
					return await MemberRequestHelper.RespondToMemberRequest(request.RequestKey, MemberRequestOptions.Approved);
				},
				success: async (result) =>
				{
					if (result != null && result.Success)
					{
						if (request.IsOutGoing || request.IsToFamilyMember)
						{
							var message = "{0} {1} {2} to {3}".FormatWith(Settings.User.Member.Firstname, Settings.User.Member.Lastname, Settings.User.Member.MainCardCodeFormatted, request.Name);
							// Only the photo's file name without extension is shown in
							// parentheses. For example, a Photo of "img/anna.png" yields "anna".
							var formattedMessage = "{0} {1} ({2}) '{3}' them with {4}.".FormatWith(Settings.User.Profile.Firstname, Settings.User.Profile.Lastname, System.IO.Path.GetFileNameWithoutExtension(request.Photo), request.Message, message);

							this.Alert(formattedMessage);
						}
					}
					else
					{
						this.RootController.Popup(MessageHelper.Processing);
					}
				});
		}
	}
}
