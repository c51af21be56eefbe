/*
 * Label that renders one tappable Glyph span per ItemsSource entry, as a rating row. Spans up to
 * and including the selected item's index use SelectedTextColor, and later ones use TextColor.
 * Tapping a span selects its item, and tapping the selected span again clears the selection.
 * Replacing ItemsSource rebuilds the spans and clears the selection; selection and colour changes
 * recolour the spans, and glyph or font changes rewrite their text.
 */
using System;
using System.Collections;
using System.Runtime.CompilerServices;
using System.Windows.Input;
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public class RatingLabel : Label
    {
        public static BindableProperty ItemsSourceProperty = BindableProperty.Create(nameof(ItemsSource), typeof(IList), typeof(RatingLabel));

        /// <summary>
        /// OneWayToSource, so taps push the chosen item out to the bound source.
        /// </summary>
        public static BindableProperty SelectedItemProperty = BindableProperty.Create(nameof(SelectedItem), typeof(object), typeof(RatingLabel), null, BindingMode.OneWayToSource);

        public static BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(RatingLabel), "✶");

        public static BindableProperty SelectedTextColorProperty = BindableProperty.Create(nameof(SelectedTextColor), typeof(Color), typeof(RatingLabel), Color.Default);

        public RatingLabel()
        {
            // ItemsSource is still null here, so this installs an empty FormattedString that the
            // later recolour and glyph updates can work on.
            SetupSpans();
        }

        public IList ItemsSource
        {
            get { return (IList)GetValue(ItemsSourceProperty); }
            set { SetValue(ItemsSourceProperty, value); }
        }

        public object SelectedItem
        {
            get { return GetValue(SelectedItemProperty); }
            set { SetValue(SelectedItemProperty, value); }
        }

        public string Glyph
        {
            get { return (string)GetValue(GlyphProperty); }
            set { SetValue(GlyphProperty, value); }
        }

        public Color SelectedTextColor
        {
            get { return (Color)GetValue(SelectedTextColorProperty); }
            set { SetValue(SelectedTextColorProperty, value); }
        }

        /// <summary>
        /// Returns -1 when nothing is selected or the item is not in the list, so no span gets the
        /// selected colour.
        /// </summary>
        public int SelectedIndex => ItemsSource?.IndexOf(SelectedItem) ?? -1;

        public int ItemsCount => ItemsSource?.Count ?? 0;

        private ICommand SpanTappedCommand => new Command<int> (x =>
        {
            // Example: with items a, b and c and b selected (index 1), tapping span 1 clears the
            // selection, while tapping span 2 selects c and colours spans 0 to 2.
            SelectedItem = ItemsSource != null && SelectedIndex != x ? ItemsSource[x] : null;
        });

        protected override void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            base.OnPropertyChanged(propertyName);

            if (propertyName == ItemsSourceProperty.PropertyName)
            {
                // Clearing first keeps an item from the old list from staying selected; its
                // recolour runs on the old spans just before they are replaced.
                SelectedItem = null;
                SetupSpans();
            }
            else if (propertyName == SelectedItemProperty.PropertyName || propertyName == TextColorProperty.PropertyName || propertyName == SelectedTextColorProperty.PropertyName)
                SetupColors();
            else if (propertyName == GlyphProperty.PropertyName || propertyName == FontFamilyProperty.PropertyName)
                SetupGlyphs();
        }

        private void SetupSpans()
        {
            var formatedString = new FormattedString();

            for (var i = 0; i < ItemsCount; i++)
            {
                var span = new Span
                {
                    Text = Glyph,
                    TextColor = i <= SelectedIndex ? SelectedTextColor : TextColor
                };

                // The span's index is the command parameter, so the shared Command<int> knows
                // which item was tapped.
                span.GestureRecognizers.Add(new TapGestureRecognizer
                {
                    Command = SpanTappedCommand,
                    CommandParameter = i
                });

                formatedString.Spans.Add(span);
            }

            FormattedText = formatedString;
        }

        private void SetupColors()
        {
            if (FormattedText?.Spans == null)
                return;

            // Bounded by both counts, because the list can grow or shrink in place without
            // ItemsSource being reassigned, leaving the span count out of step.
            for (var i = 0; i < ItemsCount && i < FormattedText.Spans.Count; i++)
                FormattedText.Spans[i].TextColor = i <= SelectedIndex ? SelectedTextColor : TextColor;
        }

        private void SetupGlyphs()
        {
            if (FormattedText?.Spans == null)
                return;

            // Only the text changes, so span colours and tap handlers are kept.
            foreach (var span in FormattedText.Spans)
                span.Text = Glyph;
        }
    }
}
