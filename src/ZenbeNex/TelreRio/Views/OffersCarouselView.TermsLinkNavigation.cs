/*
 * Routes link taps from HtmlLabel controls in the carousel view. A URL equal to the terms constant
 * opens the terms popup keyed by that URL. A URL merely containing it is split on '|', and its
 * second part is the key; if that part is empty, the previous popup is closed instead. Recognised
 * schemes go to the OS, and all other URLs are left to the label. The handler detaches itself
 * while it runs and reattaches afterwards.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using FFImageLoading.Forms;
using ZenbeNex.TelreRio.Behaviors;
using ZenbeNex.TelreRio.Controls;
using ZenbeNex.TelreRio.Helpers;
using ZenbeNex.TelreRio.ViewModels;
using ZenbeNex.TelreRio.Views.TermsAndPolicies;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
#pragma warning disable 612

    [XamlCompilation(XamlCompilationOptions.Compile)]

#pragma warning restore 612

    
    public partial class OffersCarouselView : ContentView
    {
        public OffersCarouselView()
        {
        }

        void Handle_Navigating(object sender, System.ComponentModel.CancelEventArgs e)
        {
            // Every navigation raised to this handler is stopped.
            e.Cancel = true;
        }

        static async void HtmlLabel_Navigating(object sender, WebNavigatingEventArgs e)
        {
            ((HtmlLabel)sender).Navigating -= HtmlLabel_Navigating;

            try
            {
                if (e.Url == Constants.TERMS_AND_CONDITIONS)
                {
                    popupTAndCAction(e.Url);
                    e.Cancel = true;
                }
                else if (e.Url.Contains(Constants.TERMS_AND_CONDITIONS))
                {
                    string[] tKeys = e.Url.Split('|');

                    // A URL without '|' has no second part, so this indexing throws and the catch
                    // block below handles it.
                    if (!tKeys[1].Equals(string.Empty))
                    {
                        popupTAndCAction(tKeys[1].ToString());
                        e.Cancel = true;
                    }
                    else
                    {
                        await AppNavigation.PopupPreviousAction();
                    }
                }
                else if (URLHasCorrectFormat(e.Url))
                {
                    Device.OpenUri(new Uri(e.Url.ToLower().IndexOf("www.") == 0 ? "http://" + e.Url : e.Url));
                    e.Cancel = true;
                }
                else
                {
                    e.Cancel = false;
                }
            }
            catch (Exception exc)
            {
                
                // On any failure, the raw URL is still opened if it parses as absolute, and errors
                // from opening it are ignored.
                if (Uri.TryCreate(e.Url, UriKind.Absolute, out Uri uri))
                {
                    try
                    {
                        Device.OpenUri(uri);
                    }
                    catch (Exception)
                    {
                    }
                }
                // Whatever the outcome above, the label itself never navigates after an exception.
                e.Cancel = true;
            }

            ((HtmlLabel)sender).Navigating += HtmlLabel_Navigating;
        }

        private static async void popupTAndCAction(string key)
        {
            await AppNavigation.PushPopupAsync(new TermsAndConditionsPopupPage(key));
        }

        private static bool URLHasCorrectFormat(string url)
        {
            if (url.ToLower().IndexOf("http://") == 0 || url.ToLower().IndexOf("https://") == 0
                || url.ToLower().IndexOf("tel:") == 0 || url.ToLower().IndexOf("www.") == 0
                || url.ToLower().IndexOf("mailto:") == 0 || url.ToLower().IndexOf("geo:") == 0)
            {
                return true;
            }
            else
            {
                return false;
            }
        }

    }
    
}
