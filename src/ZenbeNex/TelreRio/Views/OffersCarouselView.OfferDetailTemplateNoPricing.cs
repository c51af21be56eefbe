/*
 * Builds, in code, the view tree that shows one offer's details: a partner row, title, banner
 * image, subtitle and HTML body stacked in a scroll view, with a loading spinner laid over it.
 * LoadDataTemplate creates new controls on every call, so each item the template is applied to
 * gets its own tree and its own name scope. Styles, fonts, sizes and a converter come from
 * FindStaticResource, which checks the parents in parentValues before the application resources.
 * No binding sets a source, so every path resolves against the BindingContext the returned layout
 * inherits.
 */
using System.Collections.Generic;
using System.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Internals;
using Xamarin.Forms.Xaml;

namespace ZenbeNex.TelreRio.Views
{
	public partial class OffersCarouselView : ContentView
	{
		private sealed partial class OfferDetailTemplate
		{
			/// <summary>
			/// Returns the root AbsoluteLayout typed as object; the scroll view and the spinner are
			/// its only two children.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var layout = new Xamarin.Forms.AbsoluteLayout();
				// The scope is attached to the root so that FindByName on the returned layout can
				// reach the frame registered below as "bannerFrame".
				var nameScope = new NameScope();
				NameScope.SetNameScope(layout, nameScope);
				// A headless layout may be left out of the native view tree because it has no
				// visual properties of its own.
				layout.SetValue(Xamarin.Forms.CompressedLayout.IsHeadlessProperty, true);
				var scrollView = new Xamarin.Forms.ScrollView();
				// Proportional bounds (0, 0, 1, 1) under AbsoluteLayoutFlags.All make the scroll
				// view fill the whole root.
				scrollView.SetValue(Xamarin.Forms.AbsoluteLayout.LayoutBoundsProperty, new Xamarin.Forms.Rectangle(0, 0, 1, 1));
				scrollView.SetValue(Xamarin.Forms.AbsoluteLayout.LayoutFlagsProperty, Xamarin.Forms.AbsoluteLayoutFlags.All);
				var contentView = new ZenbeNex.TelreRio.Controls.AppMaterialContentView();
				contentView.Style = (Xamarin.Forms.Style)FindStaticResource("OfferItemStyle");
				var stack = new Xamarin.Forms.StackLayout();
				// The 10-unit padding set here is what the separator's negative horizontal margin
				// cancels further down.
				stack.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(1, 0));
				stack.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Xamarin.Forms.Thickness(10));
				stack.SetDynamicResource(Xamarin.Forms.VisualElement.BackgroundColorProperty, "StandardBackgroundColor");
				stack.SetValue(Xamarin.Forms.StackLayout.SpacingProperty, (double)0);
				stack.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.FillAndExpand);
				// Only one row of height 20 is defined and no child sets a row or column, so the
				// logo, partner name and publication title all share one cell and are placed only
				// by their horizontal options and margins.
				var partnerRow = new Xamarin.Forms.Grid();
				partnerRow.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(0, 10));
				partnerRow.SetValue(Xamarin.Forms.CompressedLayout.IsHeadlessProperty, true);
				var logoRowDefinition = new Xamarin.Forms.RowDefinition();
				logoRowDefinition.SetValue(Xamarin.Forms.RowDefinition.HeightProperty, new GridLength(20));
				((Xamarin.Forms.DefinitionCollection<Xamarin.Forms.RowDefinition>)partnerRow.GetValue(Xamarin.Forms.Grid.RowDefinitionsProperty)).Add(logoRowDefinition);
				var partnerLogo = new FFImageLoading.Forms.CachedImage();
				partnerLogo.SetValue(Xamarin.Forms.VisualElement.HeightRequestProperty, (double)20);
				partnerLogo.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.Start);
				// The logo and the partner name bind visibility to the same path, so they show or
				// hide together while the publication title stays visible.
				var partnerLogoVisibleBinding = new Xamarin.Forms.Binding("Detail.PartnerLogoEnabled");
				partnerLogo.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, partnerLogoVisibleBinding);
				var partnerLogoSourceBinding = new Xamarin.Forms.Binding("PartnerLogoUrl");
				partnerLogo.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, partnerLogoSourceBinding);
				partnerLogo.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
				partnerLogo.SetValue(Xamarin.Forms.VisualElement.WidthRequestProperty, (double)20);
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)partnerRow).Children.Add(partnerLogo);
				var partnerNameLabel = new Xamarin.Forms.Label();
				// The left margin of 25 sits past the 20-wide logo, which leaves a 5-unit gap
				// between logo and name when both share the cell.
				partnerNameLabel.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(25, 0, 0, 0));
				partnerNameLabel.SetValue(Xamarin.Forms.Label.FontAttributesProperty, FontAttributes.Bold);
				var partnerNameFont = FindStaticResource("AppBoldFont");
				partnerNameLabel.FontFamily = (string)partnerNameFont;
				partnerNameLabel.SetValue(Xamarin.Forms.Label.FontSizeProperty, (double)10);
				partnerNameLabel.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.Start);
				var partnerNameVisibleBinding = new Xamarin.Forms.Binding("Detail.PartnerLogoEnabled");
				partnerNameLabel.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, partnerNameVisibleBinding);
				var partnerNameTextBinding = new Xamarin.Forms.Binding("PartnerName");
				partnerNameLabel.SetBinding(Xamarin.Forms.Label.TextProperty, partnerNameTextBinding);
				partnerNameLabel.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)partnerRow).Children.Add(partnerNameLabel);
				// Aligned to End, this label sits at the right edge of the same shared cell as the
				// logo and name.
				var publicationLabel = new Xamarin.Forms.Label();
				var publicationFont = FindStaticResource("AppRegularFont");
				publicationLabel.FontFamily = (string)publicationFont;
				var publicationFontSize = FindStaticResource("SmallerTextSize");
				publicationLabel.FontSize = (double)publicationFontSize;
				publicationLabel.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
				publicationLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("PublicationTitle"));
				((System.Collections.Generic.ICollection<Xamarin.Forms.Behavior>)(object)(publicationLabel.GetValue(Xamarin.Forms.VisualElement.BehaviorsProperty))).Add(new global::ZenbeNex.TelreRio.Behaviors.FadeInBehavior());
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)partnerRow).Children.Add(publicationLabel);
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(partnerRow);
				var topSeparator = new Xamarin.Forms.BoxView();
				// Horizontal margins of -10 offset the stack's 10-unit padding, so the 1-unit line
				// runs the full width of the stack rather than the padded inner width.
				topSeparator.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(-10, 5, -10, 10));
				topSeparator.SetDynamicResource(Xamarin.Forms.VisualElement.BackgroundColorProperty, "AlternativeBackgroundColor");
				topSeparator.SetValue(Xamarin.Forms.VisualElement.HeightRequestProperty, (double)1);
				topSeparator.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.Fill);
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(topSeparator);
				var titleLabel = new Xamarin.Forms.Label();
				titleLabel.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(0, 0, 0, 0));
				titleLabel.SetValue(Xamarin.Forms.Label.FontAttributesProperty, FontAttributes.Bold);
				var titleFont = FindStaticResource("AppBoldFont");
				titleLabel.FontFamily = (string)titleFont;
				var titleFontSize = FindStaticResource("TitleTextSize");
				titleLabel.FontSize = (double)titleFontSize;
				// Long titles are cut at two lines so the banner below keeps a predictable
				// position.
				titleLabel.SetValue(Xamarin.Forms.Label.MaxLinesProperty, 2);
				var titleTextBinding = new Xamarin.Forms.Binding("Detail.Title");
				titleLabel.SetBinding(Xamarin.Forms.Label.TextProperty, titleTextBinding);
				((System.Collections.Generic.ICollection<Xamarin.Forms.Behavior>)(object)(titleLabel.GetValue(Xamarin.Forms.VisualElement.BehaviorsProperty))).Add(new global::ZenbeNex.TelreRio.Behaviors.FadeInBehavior());
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(titleLabel);
				var bannerFrame = new Xamarin.Forms.Frame();
				nameScope.RegisterName("bannerFrame", bannerFrame);
				// StyleId is filled only when nothing has set it yet, so an existing value is
				// kept.
				if (bannerFrame.StyleId == null)
				{
					bannerFrame.StyleId = "bannerFrame";
				}
				bannerFrame.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(0, 10));
				bannerFrame.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Xamarin.Forms.Thickness(0));
				// Corner radius combined with IsClippedToBounds lets the frame round the corners
				// of the banner image it contains.
				bannerFrame.SetValue(Xamarin.Forms.Frame.CornerRadiusProperty, (float)10);
				bannerFrame.SetValue(Xamarin.Forms.Frame.HasShadowProperty, false);
				bannerFrame.SetValue(Xamarin.Forms.Layout.IsClippedToBoundsProperty, true);
				var bannerGrid = new ZenbeNex.TelreRio.Controls.ProportionalGrid();
				// The height ratio is a fixed constant; the grid gets no other size settings here.
				bannerGrid.SetValue(ZenbeNex.TelreRio.Controls.ProportionalGrid.HeightRatioProperty, 0.5305039787798408);
				var bannerImage = new FFImageLoading.Forms.CachedImage();
				// Aspect.Fill stretches the image to the grid's bounds without keeping its own
				// proportions.
				bannerImage.SetValue(FFImageLoading.Forms.CachedImage.AspectProperty, Aspect.Fill);
				var bannerImageSourceBinding = new Xamarin.Forms.Binding("Detail.Banner.ImageUrl");
				bannerImage.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, bannerImageSourceBinding);
				((System.Collections.Generic.ICollection<Xamarin.Forms.View>)(bannerGrid.Children)).Add(bannerImage);
				bannerFrame.SetValue(Xamarin.Forms.ContentView.ContentProperty, bannerGrid);
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(bannerFrame);
				var subtitleLabel = new Xamarin.Forms.Label();
				subtitleLabel.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(0, 0, 0, 5));
				subtitleLabel.SetValue(Xamarin.Forms.Label.FontAttributesProperty, FontAttributes.Bold);
				var subtitleFontSize = FindStaticResource("NormalTextSize");
				subtitleLabel.FontSize = (double)subtitleFontSize;
				var stringIsNotNullOrEmptyConverter = FindStaticResource("StringIsNotNullOrEmpty");
				// Visibility is Detail.Subtitle passed through the converter found under
				// "StringIsNotNullOrEmpty"; the cast fails if that resource is not an
				// IValueConverter.
				var subtitleVisibleBinding = new Xamarin.Forms.Binding("Detail.Subtitle", converter: (Xamarin.Forms.IValueConverter)stringIsNotNullOrEmptyConverter);
				subtitleLabel.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, subtitleVisibleBinding);
				subtitleLabel.SetValue(Xamarin.Forms.Label.MaxLinesProperty, 2);
				var subtitleTextBinding = new Xamarin.Forms.Binding("Detail.Subtitle");
				subtitleLabel.SetBinding(Xamarin.Forms.Label.TextProperty, subtitleTextBinding);
				((System.Collections.Generic.ICollection<Xamarin.Forms.Behavior>)(object)(subtitleLabel.GetValue(Xamarin.Forms.VisualElement.BehaviorsProperty))).Add(new global::ZenbeNex.TelreRio.Behaviors.FadeInBehavior());
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(subtitleLabel);
				var contentFontSize = FindStaticResource("NormalTextSize");
				var contentLabel = new ZenbeNex.TelreRio.Controls.HtmlLabel();
				contentLabel.FontSize = (double)contentFontSize;
				// The handler is a static member of OffersCarouselView, so a subscription made by
				// one created template keeps no reference to any view instance.
				contentLabel.Navigating += OffersCarouselView.HtmlLabel_Navigating;
				var contentTextBinding = new Xamarin.Forms.Binding("Detail.Content");
				// Detail.Content is bound to Label.TextProperty on the custom HtmlLabel.
				contentLabel.SetBinding(Xamarin.Forms.Label.TextProperty, contentTextBinding);
				((System.Collections.Generic.ICollection<Xamarin.Forms.Behavior>)(object)(contentLabel.GetValue(Xamarin.Forms.VisualElement.BehaviorsProperty))).Add(new global::ZenbeNex.TelreRio.Behaviors.FadeInBehavior());
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(contentLabel);
				// The stack becomes the styled content view's content, and that content view
				// becomes the scroll view's content, giving root → scroll → styled view → stack.
				contentView.SetValue(Xamarin.Forms.ContentView.ContentProperty, stack);
				scrollView.Content = contentView;
				((System.Collections.Generic.ICollection<Xamarin.Forms.View>)(layout.Children)).Add(scrollView);
				var loadingIndicator = new Xamarin.Forms.ActivityIndicator();
				// Width and height of -1 ask AbsoluteLayout for the control's own size, and
				// PositionProportional with 0.5, 0.5 centers it in the root.
				loadingIndicator.SetValue(Xamarin.Forms.AbsoluteLayout.LayoutBoundsProperty, new Xamarin.Forms.Rectangle(0.5, 0.5, -1, -1));
				loadingIndicator.SetValue(Xamarin.Forms.AbsoluteLayout.LayoutFlagsProperty, Xamarin.Forms.AbsoluteLayoutFlags.PositionProportional);
				// IsRunning and IsVisible get separate one-way bindings to the same
				// IsLoadingDetail path, so the spinner both animates and appears only while that
				// value is true.
				var loadingRunningBinding = new Xamarin.Forms.Binding("IsLoadingDetail", Xamarin.Forms.BindingMode.OneWay);
				loadingIndicator.SetBinding(Xamarin.Forms.ActivityIndicator.IsRunningProperty, loadingRunningBinding);
				var loadingVisibleBinding = new Xamarin.Forms.Binding("IsLoadingDetail", Xamarin.Forms.BindingMode.OneWay);
				loadingIndicator.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, loadingVisibleBinding);
				((System.Collections.Generic.ICollection<Xamarin.Forms.View>)(layout.Children)).Add(loadingIndicator);
				return layout;
			}

			/// <summary>
			/// Looks up a resource by key for the template, since the template builds its views in
			/// code rather than through XAML.
			/// </summary>
			private object FindStaticResource(string key)
			{
				// parentValues is searched in its stored order and the first VisualElement whose
				// Resources contain the key wins, so a closer definition hides one with the same
				// key further along or at application level.
				foreach (var parent in parentValues)
				{
					// Items that are not VisualElements, or whose Resources are null, are skipped
					// without stopping the search.
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
					{
						return value;
					}
				}
				// When no parent has the key, the application-wide dictionary is read; resolving a
				// missing key is left to that dictionary's indexer.
				return Application.Current.Resources[key];
			}
		}
	}
}
