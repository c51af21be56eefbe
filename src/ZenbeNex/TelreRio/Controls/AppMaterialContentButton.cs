/*
 * Builds a button from one centred, single-line label that it creates in its constructor. Each
 * text property of the label is bound to the matching bindable property on the button, with the
 * button itself as the binding source, so setting Text or a font on the button restyles the label
 * without touching it. ContentPadding is bound to the view's own Padding in the same way. The
 * label ignores touches, so every tap goes to the material view underneath.
 */
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    /// <summary>
    /// A material view holding a single line of text, used as the app's button. Clicked and
    /// ClickedCommand come from the material view; the text properties pass to the inner label.
    /// </summary>
    public class AppMaterialContentButton : AppMaterialContentView
    {
        public static readonly BindableProperty TextProperty = BindableProperty.Create(nameof(Text), typeof(string), typeof(AppMaterialContentButton), null);
        public static readonly BindableProperty TextColorProperty = BindableProperty.Create(nameof(TextColor), typeof(Color), typeof(AppMaterialContentButton), Color.Default);
        public static readonly BindableProperty FontFamilyProperty = BindableProperty.Create(nameof(FontFamily), typeof(string), typeof(AppMaterialContentButton), null);
        /// <summary>
        /// The -1 default matches an unset Label FontSize in Xamarin.Forms, so a button with no
        /// FontSize keeps the label's default size instead of 0.
        /// </summary>
        public static readonly BindableProperty FontSizeProperty = BindableProperty.Create(nameof(FontSize), typeof(double), typeof(AppMaterialContentButton), -1d);
        public static readonly BindableProperty FontAttributesProperty = BindableProperty.Create(nameof(FontAttributes), typeof(FontAttributes), typeof(AppMaterialContentButton), FontAttributes.None);
        public static readonly BindableProperty CharacterSpacingProperty = BindableProperty.Create(nameof(CharacterSpacing), typeof(double), typeof(AppMaterialContentButton), 0d);
        /// <summary>
        /// Applied as the view's Padding through the binding in the constructor, so give the inner
        /// spacing here rather than through Padding.
        /// </summary>
        public static readonly BindableProperty ContentPaddingProperty = BindableProperty.Create(nameof(ContentPadding), typeof(Thickness), typeof(AppMaterialContentButton), default(Thickness));
        /// <summary>
        /// While pressed and held, the platform keeps repeating ClickedCommand, e.g. to step an
        /// amount up or down.
        /// </summary>
        public static readonly BindableProperty RepeatClickCommandWhilePressedProperty = BindableProperty.Create(nameof(RepeatClickCommandWhilePressed), typeof(bool), typeof(AppMaterialContentButton), false);

        public AppMaterialContentButton()
        {
            // NoWrap keeps the text on one line, and InputTransparent lets taps on the text reach
            // the material view that handles the click.
            var label = new Label
            {
                HorizontalTextAlignment = TextAlignment.Center,
                VerticalTextAlignment = TextAlignment.Center,
                LineBreakMode = LineBreakMode.NoWrap,
                InputTransparent = true,
            };
            // Each binding names this button as its source, so the label follows the button's
            // properties whatever BindingContext the page passes down.
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            label.SetBinding(Label.TextColorProperty, new Binding(nameof(TextColor), source: this));
            label.SetBinding(Label.FontFamilyProperty, new Binding(nameof(FontFamily), source: this));
            label.SetBinding(Label.FontSizeProperty, new Binding(nameof(FontSize), source: this));
            label.SetBinding(Label.FontAttributesProperty, new Binding(nameof(FontAttributes), source: this));
            label.SetBinding(Label.CharacterSpacingProperty, new Binding(nameof(CharacterSpacing), source: this));
            // Binds the view's own Padding, not the label's, so ContentPadding sets the space
            // between the button's edge and its text.
            SetBinding(PaddingProperty, new Binding(nameof(ContentPadding), source: this));

            // The label becomes the only content; a replaced Content would lose the text and every
            // text binding.
            Content = label;
        }

        public string Text
        {
            get => (string)GetValue(TextProperty);
            set => SetValue(TextProperty, value);
        }

        public Color TextColor
        {
            get => (Color)GetValue(TextColorProperty);
            set => SetValue(TextColorProperty, value);
        }

        public string FontFamily
        {
            get => (string)GetValue(FontFamilyProperty);
            set => SetValue(FontFamilyProperty, value);
        }

        /// <summary>
        /// Lets XAML give FontSize as a named size such as "Small" as well as a number.
        /// </summary>
        [TypeConverter(typeof(FontSizeConverter))]
        public double FontSize
        {
            get => (double)GetValue(FontSizeProperty);
            set => SetValue(FontSizeProperty, value);
        }

        public FontAttributes FontAttributes
        {
            get => (FontAttributes)GetValue(FontAttributesProperty);
            set => SetValue(FontAttributesProperty, value);
        }

        public double CharacterSpacing
        {
            get => (double)GetValue(CharacterSpacingProperty);
            set => SetValue(CharacterSpacingProperty, value);
        }

        public Thickness ContentPadding
        {
            get => (Thickness)GetValue(ContentPaddingProperty);
            set => SetValue(ContentPaddingProperty, value);
        }

        public bool RepeatClickCommandWhilePressed
        {
            get => (bool)GetValue(RepeatClickCommandWhilePressedProperty);
            set => SetValue(RepeatClickCommandWhilePressedProperty, value);
        }
    }
}
