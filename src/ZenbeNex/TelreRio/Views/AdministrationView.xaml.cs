/*
 * Code-behind for a view whose layout lives in its paired XAML, compiled at build time, and whose
 * only code is a constructor that loads that markup.
 */
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using MonkeyCache.FileStore;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.Services;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Models;
using Newtonsoft.Json;
using ZenbeNex.TelreRio.Controls;

namespace ZenbeNex.TelreRio.Views
{
    [SuppressMessage("ReSharper", "RedundantBaseQualifier")]
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AdministrationView : AppContentView
	{
		
		/// <summary>
		/// InitializeComponent builds the controls declared in the XAML; without this call the view
		/// would show nothing.
		/// </summary>
		public AdministrationView () => InitializeComponent ();
	}
}
