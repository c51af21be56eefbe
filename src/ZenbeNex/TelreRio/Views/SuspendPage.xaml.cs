using System;
using System.Linq;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Stores;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
	public partial class SuspendPage : AppContentPage
	{
		readonly CodebookStore _codebookStore = CodebookStore.Instance;
		public SuspendPage() : base("account_suspend")
		{
			InitializeComponent();
		}

		async void HtmlLabel_Navigating(object sender, WebNavigatingEventArgs e)
		{
			// Only menu items routed to "html_content" whose parameter matches the tapped URL are
			// opened in the app; any other link is opened externally.
			// Cancelling must happen before the await, otherwise the label would also open the
			// link itself.
			e.Cancel = true;
			var url = e.Url;
			var item = (await _codebookStore.GetMenuItems())?.FirstOrDefault(x => x.RouteName == "html_content" && IsEqual(x.RouteParameterData, url));
			if(item != null)
			{
				await NavigationHelper.GoToRouteAsync(item.RouteName, item.RouteParameter, url);
			}
			else
			{
				await HtmlLabel.OpenLink(url);
			}
		}
		/// <summary>
		/// Compares URLs ignoring case and anything after '#', treating null as empty, so "a/B#x"
		/// matches "A/b".
		/// </summary>
		static internal bool IsEqual(string first, string second)
		{
			if (first == null)
				first = String.Empty;
			if (second == null)
				second = String.Empty;
			if (first.Contains("#"))
				first = first.Split('#')[0];
			if (second.Contains("#"))
				second = second.Split('#')[0];
			return first.Equals(second, StringComparison.OrdinalIgnoreCase);
		}
	}
}
