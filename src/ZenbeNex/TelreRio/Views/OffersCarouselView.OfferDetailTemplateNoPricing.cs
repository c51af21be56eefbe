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
			/// Builds one carousel card: a full-size scroll view with the offer content, plus a
			/// centred loading spinner added after it so it draws on top. Returns the root
			/// AbsoluteLayout, which becomes the template content.
			/// </summary>
			internal object LoadDataTemplate()
			{
				var layout = new Xamarin.Forms.AbsoluteLayout();
				var nameScope = new NameScope();
				NameScope.SetNameScope(layout, nameScope);
				layout.SetValue(Xamarin.Forms.CompressedLayout.IsHeadlessProperty, true);
				var scrollView = new Xamarin.Forms.ScrollView();
				// Bounds 0, 0, 1, 1 with all flags proportional make the scroll view fill the
				// whole card.
				scrollView.SetValue(Xamarin.Forms.AbsoluteLayout.LayoutBoundsProperty, new Xamarin.Forms.Rectangle(0, 0, 1, 1));
				scrollView.SetValue(Xamarin.Forms.AbsoluteLayout.LayoutFlagsProperty, Xamarin.Forms.AbsoluteLayoutFlags.All);
				var contentView = new ZenbeNex.TelreRio.Controls.AppMaterialContentView();
				contentView.Style = (Xamarin.Forms.Style)FindStaticResource("OfferItemStyle");
				var stack = new Xamarin.Forms.StackLayout();
				stack.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(1, 0));
				stack.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Xamarin.Forms.Thickness(10));
				stack.SetDynamicResource(Xamarin.Forms.VisualElement.BackgroundColorProperty, "StandardBackgroundColor");
				stack.SetValue(Xamarin.Forms.StackLayout.SpacingProperty, (double)0);
				// FillAndExpand lets the content background stretch to full height on cards with
				// short content.
				stack.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.FillAndExpand);
				var __r0 = new Xamarin.Forms.Grid();
				__r0.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(0, 10));
				__r0.SetValue(Xamarin.Forms.CompressedLayout.IsHeadlessProperty, true);
				var __r1 = new Xamarin.Forms.RowDefinition();
				__r1.SetValue(Xamarin.Forms.RowDefinition.HeightProperty, new GridLength(20));
				((Xamarin.Forms.DefinitionCollection<Xamarin.Forms.RowDefinition>)__r0.GetValue(Xamarin.Forms.Grid.RowDefinitionsProperty)).Add(__r1);
				var __r2 = new FFImageLoading.Forms.CachedImage();
				__r2.SetValue(Xamarin.Forms.VisualElement.HeightRequestProperty, (double)20);
				__r2.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.Start);
				// The logo and the partner name share the same visibility flag, so they always
				// show and hide together.
				var __b0 = new Xamarin.Forms.Binding("Detail.PartnerLogoEnabled");
				__r2.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, __b0);
				var __b1 = new Xamarin.Forms.Binding("PartnerLogoUrl");
				__r2.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, __b1);
				__r2.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
				__r2.SetValue(Xamarin.Forms.VisualElement.WidthRequestProperty, (double)20);
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)__r0).Children.Add(__r2);
				var __r3 = new Xamarin.Forms.Label();
				// The 25 left margin clears the 20-wide logo in the same grid cell, leaving a 5
				// gap.
				__r3.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(25, 0, 0, 0));
				__r3.SetValue(Xamarin.Forms.Label.FontAttributesProperty, FontAttributes.Bold);
				var __r4 = FindStaticResource("AppBoldFont");
				__r3.FontFamily = (string)__r4;
				__r3.SetValue(Xamarin.Forms.Label.FontSizeProperty, (double)10);
				__r3.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.Start);
				var __b2 = new Xamarin.Forms.Binding("Detail.PartnerLogoEnabled");
				__r3.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, __b2);
				var __b3 = new Xamarin.Forms.Binding("PartnerName");
				__r3.SetBinding(Xamarin.Forms.Label.TextProperty, __b3);
				__r3.SetValue(Xamarin.Forms.View.VerticalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)__r0).Children.Add(__r3);
				var publicationLabel = new Xamarin.Forms.Label();
				var __r6 = FindStaticResource("AppRegularFont");
				publicationLabel.FontFamily = (string)__r6;
				var __r5 = FindStaticResource("SmallerTextSize");
				publicationLabel.FontSize = (double)__r5;
				// The publication title is right-aligned in the same single-row grid as the logo
				// and name, on the opposite side.
				publicationLabel.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.End);
				publicationLabel.SetBinding(Xamarin.Forms.Label.TextProperty, new Xamarin.Forms.Binding("PublicationTitle"));
				((System.Collections.Generic.ICollection<Xamarin.Forms.Behavior>)(object)(publicationLabel.GetValue(Xamarin.Forms.VisualElement.BehaviorsProperty))).Add(new global::ZenbeNex.TelreRio.Behaviors.FadeInBehavior());
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)__r0).Children.Add(publicationLabel);
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(__r0);
				var __r10 = new Xamarin.Forms.BoxView();
				// The negative horizontal margins cancel the stack's 10 padding, so the divider
				// runs edge to edge across the card.
				__r10.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(-10, 5, -10, 10));
				__r10.SetDynamicResource(Xamarin.Forms.VisualElement.BackgroundColorProperty, "AlternativeBackgroundColor");
				__r10.SetValue(Xamarin.Forms.VisualElement.HeightRequestProperty, (double)1);
				__r10.SetValue(Xamarin.Forms.View.HorizontalOptionsProperty, Xamarin.Forms.LayoutOptions.Fill);
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(__r10);
				var __r7 = new Xamarin.Forms.Label();
				__r7.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(0, 0, 0, 0));
				__r7.SetValue(Xamarin.Forms.Label.FontAttributesProperty, FontAttributes.Bold);
				var __r8 = FindStaticResource("AppBoldFont");
				__r7.FontFamily = (string)__r8;
				var __r9 = FindStaticResource("TitleTextSize");
				__r7.FontSize = (double)__r9;
				__r7.SetValue(Xamarin.Forms.Label.MaxLinesProperty, 2);
				var __b4 = new Xamarin.Forms.Binding("Detail.Title");
				__r7.SetBinding(Xamarin.Forms.Label.TextProperty, __b4);
				((System.Collections.Generic.ICollection<Xamarin.Forms.Behavior>)(object)(__r7.GetValue(Xamarin.Forms.VisualElement.BehaviorsProperty))).Add(new global::ZenbeNex.TelreRio.Behaviors.FadeInBehavior());
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(__r7);
				var __r12 = new Xamarin.Forms.Frame();
				// The frame is registered in the template's own name scope, so each card instance
				// resolves "bannerFrame" to its own frame.
				nameScope.RegisterName("bannerFrame", __r12);
				// A StyleId that has already been set is kept. The name is only a default.
				if (__r12.StyleId == null)
				{
					__r12.StyleId = "bannerFrame";
				}
				__r12.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(0, 10));
				__r12.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Xamarin.Forms.Thickness(0));
				__r12.SetValue(Xamarin.Forms.Frame.CornerRadiusProperty, (float)10);
				__r12.SetValue(Xamarin.Forms.Frame.HasShadowProperty, false);
				// Clipping together with the 10 corner radius keeps the banner image inside the
				// rounded corners.
				__r12.SetValue(Xamarin.Forms.Layout.IsClippedToBoundsProperty, true);
				var __r13 = new ZenbeNex.TelreRio.Controls.ProportionalGrid();
				// The banner height is this ratio of its width. For example, a 377-wide banner is
				// 0.5305 × 377 = 200 high, so banner images keep one fixed shape across cards.
				__r13.SetValue(ZenbeNex.TelreRio.Controls.ProportionalGrid.HeightRatioProperty, 0.5305039787798408);
				var __r14 = new FFImageLoading.Forms.CachedImage();
				// Aspect.Fill stretches the image to the proportional box rather than cropping or
				// letterboxing, so the image's own shape does not change the card layout.
				__r14.SetValue(FFImageLoading.Forms.CachedImage.AspectProperty, Aspect.Fill);
				var __b5 = new Xamarin.Forms.Binding("Detail.Banner.ImageUrl");
				__r14.SetBinding(FFImageLoading.Forms.CachedImage.SourceProperty, __b5);
				((System.Collections.Generic.ICollection<Xamarin.Forms.View>)(__r13.Children)).Add(__r14);
				__r12.SetValue(Xamarin.Forms.ContentView.ContentProperty, __r13);
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(__r12);
				var __r15 = new Xamarin.Forms.Label();
				__r15.SetValue(Xamarin.Forms.View.MarginProperty, new Xamarin.Forms.Thickness(0, 0, 0, 5));
				__r15.SetValue(Xamarin.Forms.Label.FontAttributesProperty, FontAttributes.Bold);
				var __r16 = FindStaticResource("NormalTextSize");
				__r15.FontSize = (double)__r16;
				// The converter hides the subtitle label when the subtitle is null or empty, so it
				// leaves no blank line or 5 bottom margin.
				var __r17 = FindStaticResource("StringIsNotNullOrEmpty");
				var __b6 = new Xamarin.Forms.Binding("Detail.Subtitle", converter: (Xamarin.Forms.IValueConverter)__r17);
				__r15.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, __b6);
				__r15.SetValue(Xamarin.Forms.Label.MaxLinesProperty, 2);
				var __b7 = new Xamarin.Forms.Binding("Detail.Subtitle");
				__r15.SetBinding(Xamarin.Forms.Label.TextProperty, __b7);
				((System.Collections.Generic.ICollection<Xamarin.Forms.Behavior>)(object)(__r15.GetValue(Xamarin.Forms.VisualElement.BehaviorsProperty))).Add(new global::ZenbeNex.TelreRio.Behaviors.FadeInBehavior());
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(__r15);
				var __r18 = FindStaticResource("NormalTextSize");
				var __r19 = new ZenbeNex.TelreRio.Controls.HtmlLabel();
				__r19.FontSize = (double)__r18;
				// Link taps inside the offer HTML go to a static handler on OffersCarouselView
				// that is shared by every card.
				__r19.Navigating += OffersCarouselView.HtmlLabel_Navigating;
				var __b8 = new Xamarin.Forms.Binding("Detail.Content");
				__r19.SetBinding(Xamarin.Forms.Label.TextProperty, __b8);
				((System.Collections.Generic.ICollection<Xamarin.Forms.Behavior>)(object)(__r19.GetValue(Xamarin.Forms.VisualElement.BehaviorsProperty))).Add(new global::ZenbeNex.TelreRio.Behaviors.FadeInBehavior());
				((Xamarin.Forms.Layout<Xamarin.Forms.View>)stack).Children.Add(__r19);
				contentView.SetValue(Xamarin.Forms.ContentView.ContentProperty, stack);
				scrollView.Content = contentView;
				((System.Collections.Generic.ICollection<Xamarin.Forms.View>)(layout.Children)).Add(scrollView);
				var __r20 = new Xamarin.Forms.ActivityIndicator();
				// A width and height of -1 keep the spinner's natural size. The proportional
				// position 0.5, 0.5 centres it.
				__r20.SetValue(Xamarin.Forms.AbsoluteLayout.LayoutBoundsProperty, new Xamarin.Forms.Rectangle(0.5, 0.5, -1, -1));
				__r20.SetValue(Xamarin.Forms.AbsoluteLayout.LayoutFlagsProperty, Xamarin.Forms.AbsoluteLayoutFlags.PositionProportional);
				// Both the running state and the visibility follow IsLoadingDetail, so the spinner
				// is hidden once loading ends and does not cover the content.
				var __b9 = new Xamarin.Forms.Binding("IsLoadingDetail", Xamarin.Forms.BindingMode.OneWay);
				__r20.SetBinding(Xamarin.Forms.ActivityIndicator.IsRunningProperty, __b9);
				var __b10 = new Xamarin.Forms.Binding("IsLoadingDetail", Xamarin.Forms.BindingMode.OneWay);
				__r20.SetBinding(Xamarin.Forms.VisualElement.IsVisibleProperty, __b10);
				((System.Collections.Generic.ICollection<Xamarin.Forms.View>)(layout.Children)).Add(__r20);
				return layout;
			}

			/// <summary>
			/// Searches the parent elements in parentValues order, using the first resource
			/// dictionary that has the key, and only then falls back to the application resources.
			/// Application.Current.Resources[key] throws if the key is absent there too, so each
			/// key used here must exist somewhere.
			/// </summary>
			private object FindStaticResource(string key)
			{
				foreach (var parent in parentValues)
				{
					if (parent is VisualElement element && element.Resources != null && element.Resources.TryGetValue(key, out var value))
					{
						return value;
					}
				}
				return Application.Current.Resources[key];
			}
		}
	}
}
