using Rg.Plugins.Popup.Contracts;
using System;
using Xamarin.Essentials;
using Xamarin.Forms;
using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    public partial class OffersFiltersView : ContentView
    {
        #region Construtores

        /// <summary>
        /// InitializeComponent builds the view in code and sets its OffersFiltersViewModel.
        /// </summary>
        public OffersFiltersView()
        {
            InitializeComponent();
        }

        #endregion //Construtores
    }
}
