// Stand-in for XamarinBackgroundKit's MaterialContentView and MaterialShapeView (compiled into the app's assembly).
using System;
using System.Windows.Input;
using Xamarin.Forms;
using XamarinBackgroundKit.Abstractions;
using XamarinBackgroundKit.Shapes;

namespace XamarinBackgroundKit.Controls
{
    /// <summary>
    /// A ContentView painted by its Background that can be clicked. Each view starts with its own
    /// Background, so values set on it (or forwarded to it) are never lost.
    /// </summary>
    public class MaterialContentView : ContentView, IBackgroundElement
    {
        public static new readonly BindableProperty BackgroundProperty =
            BindableProperty.Create(nameof(Background), typeof(Background), typeof(MaterialContentView),
                propertyChanged: (bindable, oldValue, newValue) =>
                    ((MaterialContentView)bindable).OnBackgroundChanged((Background)oldValue, (Background)newValue),
                defaultValueCreator: bindable => new Background());

        public static readonly BindableProperty ClickedCommandProperty =
            BindableProperty.Create(nameof(ClickedCommand), typeof(ICommand), typeof(MaterialContentView));

        public static readonly BindableProperty ClickedCommandParameterProperty =
            BindableProperty.Create(nameof(ClickedCommandParameter), typeof(object), typeof(MaterialContentView));

        public event EventHandler Clicked;

        /// <summary>
        /// Hides VisualElement.Background (a Brush), as the app's views set this one.
        /// </summary>
        public new Background Background
        {
            get => (Background)GetValue(BackgroundProperty);
            set => SetValue(BackgroundProperty, value);
        }

        public ICommand ClickedCommand
        {
            get => (ICommand)GetValue(ClickedCommandProperty);
            set => SetValue(ClickedCommandProperty, value);
        }

        public object ClickedCommandParameter
        {
            get => GetValue(ClickedCommandParameterProperty);
            set => SetValue(ClickedCommandParameterProperty, value);
        }

        public virtual void OnBackgroundChanged(Background oldValue, Background newValue)
        {
        }

        /// <summary>
        /// A tap on the view, as the screen or a test sends it: when enabled, raises Clicked and
        /// runs ClickedCommand with ClickedCommandParameter if it can execute.
        /// </summary>
        public void SendClicked()
        {
            if (!IsEnabled)
                return;

            Clicked?.Invoke(this, EventArgs.Empty);

            var parameter = ClickedCommandParameter;
            if (ClickedCommand?.CanExecute(parameter) == true)
                ClickedCommand.Execute(parameter);
        }
    }

    /// <summary>
    /// A material view whose outline is Shape.
    /// </summary>
    public class MaterialShapeView : MaterialContentView
    {
        public static readonly BindableProperty ShapeProperty =
            BindableProperty.Create(nameof(Shape), typeof(IBackgroundShape), typeof(MaterialShapeView));

        public IBackgroundShape Shape
        {
            get => (IBackgroundShape)GetValue(ShapeProperty);
            set => SetValue(ShapeProperty, value);
        }
    }
}
