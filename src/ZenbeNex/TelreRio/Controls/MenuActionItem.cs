/*
 * Describes one menu action as a bindable object: a glyph string, the colour to draw it in, the
 * command to run, and whether it is shown. Each value is stored in a BindableProperty, so it can
 * be set directly or supplied by a binding. The class holds data only and has no behaviour of its
 * own.
 */
using Xamarin.Forms;

namespace ZenbeNex.TelreRio.Controls
{
    public class MenuActionItem : BindableObject
    {
        public static readonly BindableProperty GlyphProperty = BindableProperty.Create(nameof(Glyph), typeof(string), typeof(MenuActionItem), default(string));
        public static readonly BindableProperty GlyphColorProperty = BindableProperty.Create(nameof(GlyphColor), typeof(Color), typeof(MenuActionItem), Color.Default);
        public static readonly BindableProperty CommandProperty = BindableProperty.Create(nameof(Command), typeof(Command), typeof(MenuActionItem), default(Command));
        /// <summary>
        /// Defaults to true, so an item is shown unless a binding or setter turns it off.
        /// </summary>
        public static readonly BindableProperty IsVisibleProperty = BindableProperty.Create(nameof(IsVisible), typeof(bool), typeof(MenuActionItem), true);

        public string Glyph
        {
            get => (string)GetValue(GlyphProperty);
            set => SetValue(GlyphProperty, value);
        }

        public Color GlyphColor
        {
            get => (Color)GetValue(GlyphColorProperty);
            set => SetValue(GlyphColorProperty, value);
        }

        public Command Command
        {
            get => (Command)GetValue(CommandProperty);
            set => SetValue(CommandProperty, value);
        }

        public bool IsVisible
        {
            get => (bool)GetValue(IsVisibleProperty);
            set => SetValue(IsVisibleProperty, value);
        }
    }
}
