/*
 * Fills the two expander headers with the lead's custom detail, resolved against the selected tab,
 * and keeps the swipe handler's tab and last offer index in step with that text. Tapping the offer
 * image gathers the text of every offer across all tabs, resolves its placeholders and opens the
 * popup at the current swipe index. When the main grid's size changes, its height is stored in
 * ContentHeight and, after a short delay, the expanded row layout is applied again.
 */
#pragma warning disable CS0618 // ignore pls
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using FFImageLoading.Forms;
using Rg.Plugins.Popup.Extensions;
using Xamarin.Essentials;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

using ZenbeNex.TelreRio.ViewModels;

namespace ZenbeNex.TelreRio.Views
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class OffersCarouselView : ContentView
    {
        void UpdateTextContent(int tabIndex)
        {
            // The null-propagated Count is null only when the layout or its children are missing,
            // so an empty children list still continues.
            if( TextContentStackLayout?.Children?.Count == null )
                return;

            // This is the child offer count of the tab whose IndexInArray equals tabIndex, or 0
            // when there is no such tab or list.
            var tabCnt = viewModel
                ?.TabBriefViewModels?.FirstOrDefault( m => m?.Info?.IndexInArray == tabIndex )
                ?.ChildOfferBriefViewModels?.Count ?? 0;

            // Passing tabCnt - 1 asks for the index of the tab's last offer; an empty tab passes
            // -1.
            var maxIndexForThisTab = TabIndexToOfferIndex( tabCnt - 1, tabIndex );


            // The first two children are cast to Expander and their header StackLayouts' children
            // to Label, so any other view type there throws InvalidCastException.
            var textContentLabels = TextContentStackLayout.Children
                .Take( 2 ) // Both children are Expander
                .Cast<Expander>().Select( exp => exp.HeaderContent ).Cast<StackLayout>().SelectMany( sl => sl.Children )
                .Cast<Label>().ToList();

            foreach(var lbl in textContentLabels )
            {
                // Without custom detail text, or when the offer index comes back as -2, each label
                // is blanked instead of filled.
                if( viewModel?.LeadViewModel?.Lead?.CustomDetail == null || maxIndexForThisTab == -2 )
                {
                    lbl.Text = "";
                    continue;
                }

                // Every label gets the same string, with offer variables left unreplaced, and the
                // tab plus its last offer index are passed as context.
                lbl.Text = ReplaceOfferPlaceholders
                (
                    viewModel.LeadViewModel.Lead.CustomDetail,
                    gotAnswers: out string _,
                    replaceOfferVariables: false,
                    configObj: ( viewModel, indices: (tabIndex, maxIndexForThisTab), execRecursively: true )
                );
            }

            // Update the SwipeHandler's info, too
            SwipeHandler.TabIndex = tabIndex;
            SwipeHandler.MaxOfferIndexForCurrTab = maxIndexForThisTab;
        }

        async void OfferImage_Clicked(object sender, EventArgs e)
        {
            // Offer view models are fetched concurrently, but Task.WhenAll keeps the flattened
            // tab-then-offer order, so position i matches the i-th offer across all tabs.
            var offerViewModels = tabBriefViewModels is null ? null : await Task.WhenAll( tabBriefViewModels
                .Where( t => t?.ChildOfferBriefViewModels != null ).SelectMany( t => t.ChildOfferBriefViewModels )
                .Select( async oBriefVM => oBriefVM is null ? null : await oBriefVM.GetOfferViewModel( viewModel.LeadViewModel ) ) );

            // A null detail becomes an empty string, plain Content is used as is, and otherwise
            // the sticker fields are joined with spaces.
            var offerInfos = offerViewModels
                ?.Select( oVM => oVM?.Detail ).Select( oDVM => oDVM switch
                {
                    null => string.Empty, { Content: string content } => content, { Sticker: var sticker } =>
                        $"{sticker?.Header1} {sticker?.Header2} {sticker?.Header3} {sticker?.Detail1} "
                        + $"{sticker?.Detail2} {sticker?.Footnote} {sticker?.Footnote2} {sticker?.Price} "
                        + sticker?.Currency,
                } ).ToList() ?? new();
            for(var i = 0; i < offerInfos?.Count; ++i )
            {
                // Every slot is built from its own offer text only, so each popup page gets its
                // own offer resolved; texts containing "#anker" get that tag put in
                // front.
                var questionVals = offerInfos.Skip( i ).Take( 1 ).Select
                (
                    oInfo => ((oInfo ?? "").ToLower().Contains( "#anker" ) ? "#anker " : "") + oInfo + "\r\n"
                ).Aggregate( string.Concat );

                questionVals.LogMessage_NotImportant();


                // The resolved text overwrites the same slot, so the list passed to the popup
                // keeps the offer order.
                var mixedInfo = ReplaceOfferPlaceholders( questionVals, gotAnswers: out _ );

                mixedInfo.LogMessage_NotImportant();

                offerInfos[ i ] = mixedInfo;
            }

            // The popup opens at the swipe handler's current index.
            await Popup.SelectAndNavToIndex( offerInfos, curr: SwipeHandler.CurrIndex, pageTitleForEmpty: "",
                pageTitleForIndex: "Tarifvorteil {!__ALLGEMEIN_ANGEBOTENUMMER}" );
        }

        async void MainGrid_OnSizeChanged(object sender, EventArgs e)
        {
            var totalHeight = MainGrid.Height;
            ContentHeight = totalHeight;

            // The 28 ms wait lets layout settle before the rows are reassigned; default arguments
            // are enough because the tap handler ignores them.
            await Task.Delay( 28 );
            Expander_OnTapped( sender: default, e: default );

            $"Main grid size: {MainGrid.Height}\r\n".LogMessage_NotImportant();
        }

        /// <summary>
        /// The walk is depth-first with each parent before its children, so the list starts with
        /// this view's height and then gives its descendants' heights in order.
        /// </summary>
        private void GetChildContentHeight(View view, List<double> heights)
        {
            if( view is null )
                return;

            heights.Add( view.Height );
            switch( view )
            {
                case StackLayout sl:
                    foreach( var child in sl.Children )
                        GetChildContentHeight( child, heights );
                    break;
                case Grid grid:
                    foreach( var child in grid.Children )
                        GetChildContentHeight( child, heights );
                    break;
                case Frame frame:
                    GetChildContentHeight( frame.Content, heights );
                    break;
            }
        }

        void ExpandViewContainer()
        {
            TextContentStackLayout.SetValue( Grid.RowProperty, 1 );
            BottomStackLayout.SetValue( Grid.RowProperty, 2 );
        }

        void UnexpandViewContainer()
        {
        }

        /// <summary>
        /// This does the same height bookkeeping as MainGrid_OnSizeChanged, but without the delay
        /// or the re-expand.
        /// </summary>
        private void MainGrid_SizeChanged(object sender, EventArgs? e)
        {
            var totalHeight = MainGrid.Height;

            ContentHeight = totalHeight;
        }

        /// <summary>
        /// This logs the grid's height and its ratio to the main grid's height; a zero main height
        /// yields an infinite or NaN ratio rather than an exception.
        /// </summary>
        private void Grid_SizeChanged(object sender, EventArgs e)
        {
            $"{(sender as Grid).Height}\r\n{(sender as Grid).Height / MainGrid.Height}".LogMessage_NotImportant();
        }

        private void Expander_OnTapped(object sender, EventArgs e)
        {
            ExpandViewContainer();
        }
    }
}
