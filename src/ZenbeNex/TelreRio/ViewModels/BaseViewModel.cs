/*
 * Base for the view models: it adds bindable initializing, busy, navigating and title values on
 * top of ObservableObject, each set through SetProperty, and a dispose pattern that derived
 * classes extend by overriding Dispose(bool) and calling the base.
 */
using System;
using ZenbeNex.TelreRio.Helpers;

namespace ZenbeNex.TelreRio.ViewModels
{
	public abstract class BaseViewModel : ObservableObject, IDisposable
	{
		#region Members fields

		private bool _isInitializing = false;
		private bool _isBusy = false;
		private bool _isNavigating = false;
		private string _title = null;
		private bool _disposed = false;
		#endregion

		#region Properties

		public bool IsInitializing
		{
			get => _isInitializing;
			set => SetProperty(ref _isInitializing, value);
		}

		public bool IsBusy
		{
			get => _isBusy;
			set => SetProperty(ref _isBusy, value);
		}

		public bool IsNavigating
		{
			get => _isNavigating;
			set => SetProperty(ref _isNavigating, value);
		}

		public virtual string Title
		{
			get => _title;
			set => SetProperty(ref _title, value);
		}

		#endregion Properties

		#region IDisposable

		public void Dispose()
		{
			Dispose(true);
			GC.SuppressFinalize(this);
		}

		protected virtual void Dispose(bool disposing)
		{
			// A second Dispose call returns here, so the flag is set only once.
			if(_disposed)
			{
				return;
			}

			_disposed = true;
		}

		#endregion IDisposable
	}
}
