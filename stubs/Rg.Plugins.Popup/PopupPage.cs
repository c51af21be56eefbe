// Stand-in for Rg.Plugins.Popup's PopupPage, its enums and MoveAnimation: a page shown over the current page.
using System;
using Rg.Plugins.Popup.Animations;
using Rg.Plugins.Popup.Enums;
using Xamarin.Forms;

namespace Rg.Plugins.Popup.Pages
{
    /// <summary>
    /// A page that PopupNavigation shows over the current page. There is no renderer, so the
    /// animation and the system padding are only kept as values.
    /// </summary>
    public class PopupPage : ContentPage
    {
        public static readonly BindableProperty CloseWhenBackgroundIsClickedProperty =
            BindableProperty.Create(nameof(CloseWhenBackgroundIsClicked), typeof(bool), typeof(PopupPage), true);

        public static readonly BindableProperty SystemPaddingSidesProperty =
            BindableProperty.Create(nameof(SystemPaddingSides), typeof(PaddingSide), typeof(PopupPage),
                PaddingSide.All);

        public static readonly BindableProperty AnimationProperty =
            BindableProperty.Create(nameof(Animation), typeof(IPopupAnimation), typeof(PopupPage));

        public bool CloseWhenBackgroundIsClicked
        {
            get => (bool)GetValue(CloseWhenBackgroundIsClickedProperty);
            set => SetValue(CloseWhenBackgroundIsClickedProperty, value);
        }

        public PaddingSide SystemPaddingSides
        {
            get => (PaddingSide)GetValue(SystemPaddingSidesProperty);
            set => SetValue(SystemPaddingSidesProperty, value);
        }

        public IPopupAnimation Animation
        {
            get => (IPopupAnimation)GetValue(AnimationProperty);
            set => SetValue(AnimationProperty, value);
        }

        /// <summary>
        /// Not handled by default: whoever sends the back button closes the top popup when this
        /// returns false. Pages override it to return true and stay open.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            return false;
        }
    }
}

namespace Rg.Plugins.Popup.Enums
{
    [Flags]
    public enum PaddingSide
    {
        Left = 1,
        Top = 2,
        Right = 4,
        Bottom = 8,
        All = Left | Top | Right | Bottom
    }

    public enum MoveAnimationOptions
    {
        Center,
        Left,
        Top,
        Right,
        Bottom
    }
}

namespace Rg.Plugins.Popup.Animations
{
    /// <summary>
    /// How a popup enters and leaves the screen.
    /// </summary>
    public interface IPopupAnimation
    {
        uint DurationIn { get; set; }

        uint DurationOut { get; set; }
    }

    /// <summary>
    /// Slides the popup in from PositionIn and out to PositionOut.
    /// </summary>
    public class MoveAnimation : IPopupAnimation
    {
        public uint DurationIn { get; set; } = 300;

        public uint DurationOut { get; set; } = 300;

        public MoveAnimationOptions PositionIn { get; set; } = MoveAnimationOptions.Bottom;

        public MoveAnimationOptions PositionOut { get; set; } = MoveAnimationOptions.Bottom;
    }
}

namespace Rg.Plugins.Popup.Extensions
{
    /// <summary>
    /// Placeholder: the app imports this namespace but calls nothing in it.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}

namespace Rg.Plugins.Popup.Converters.TypeConverters
{
    /// <summary>
    /// Placeholder: the app imports this namespace but calls nothing in it.
    /// </summary>
    internal static class NamespacePlaceholder
    {
    }
}
