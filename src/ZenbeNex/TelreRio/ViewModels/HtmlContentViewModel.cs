/*
 * Holds a web-view source for one stored URL and rebuilds it on initialization, refresh or URL
 * change. The constructor runs InitializeCommand immediately. Both commands create a new
 * UrlWebViewSource from _contentUrl. IsInitializing guards initialization and IsBusy guards
 * refresh. Errors are passed to ExceptionHelper.
 */
using System;
using System.Threading.Tasks;
using ZenbeNex.TelreRio.Helpers;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.ViewModels
{
	/// <summary>
	/// Represents a view-model of a web page of specified URL.
	/// </summary>
	public class HtmlContentViewModel : BaseViewModel
	{
		private string _contentUrl;
		private bool _isRefreshing;
		private UrlWebViewSource _content;

		public HtmlContentViewModel(string contentUrl)
		{
			_contentUrl = contentUrl;

			InitializeCommand = new Command(async () => await ExecuteInitializeCommand());
			RefreshCommand = new Command(async () => await ExecuteRefreshCommand());

			InitializeCommand.Execute(null);
		}

		public Command InitializeCommand { get; }

		private async Task ExecuteInitializeCommand()
		{
			if (IsInitializing)
			{
				return;
			}

			IsInitializing = true;

			try
			{
				Content = new UrlWebViewSource { Url = _contentUrl };
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsInitializing = false;
			}
		}

		public Command RefreshCommand { get; }

		private async Task ExecuteRefreshCommand()
		{
			if (IsBusy)
			{
				return;
			}

			IsBusy = true;
			// IsRefreshing is raised together with IsBusy and cleared in finally, so it returns to
			// false even when building the source throws.
			IsRefreshing = true;

			try
			{
				// A fresh instance is assigned instead of changing Url on the current one, so
				// Content receives a new value.
				Content = new UrlWebViewSource { Url = _contentUrl };
			}
			catch (Exception ex)
			{
				await ExceptionHelper.TryHandleAsync(ex);
			}
			finally
			{
				IsBusy = false;
				IsRefreshing = false;
			}
		}

		public bool IsRefreshing
		{
			get => _isRefreshing;
			set => SetProperty(ref _isRefreshing, value);
		}

		public UrlWebViewSource Content
		{
			get => _content;
			set => SetProperty(ref _content, value);
		}

		public async Task UpdateContentUrl(string contentUrl)
		{
			_contentUrl = contentUrl;
			// If a refresh is already running, IsBusy makes this return early, so the new URL is
			// stored but not loaded.
			await ExecuteRefreshCommand();
		}
	}
}
