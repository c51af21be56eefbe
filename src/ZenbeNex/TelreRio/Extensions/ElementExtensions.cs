using System.Threading.Tasks;
using Xamarin.Forms;
using ZenbeNex.TelreRio.Controls;

namespace ZenbeNex.TelreRio.Extensions
{
    public static class ElementExtensions
    {
        /// <summary>
        /// Finds the first element below this one whose ClassId matches, depth first. Unless
        /// searchDeep is set, the search does not enter nested AppContentViews, which hold their
        /// own ids.
        /// </summary>
        public static Element FindElementByClassId(this Element element, string classId, bool searchDeep = false)
        {
            if (element == null || string.IsNullOrEmpty(classId))
            {
                return null;
            }

            foreach (var child in ((IElementController)element).LogicalChildren)
            {
                if (child.ClassId == classId)
                {
                    return child;
                }

                if (searchDeep || !(child is AppContentView))
                {
                    var found = child.FindElementByClassId(classId, searchDeep);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Scrolls the given scroll view, or the nearest one that holds the element, until the
        /// element is at the given position; animated over duration milliseconds unless animated
        /// is false. Does nothing outside a scroll view.
        /// </summary>
        public static Task ScrollIntoView(this VisualElement element, ScrollToPosition position = ScrollToPosition.MakeVisible, ScrollView scrollView = null, int duration = 250, bool animated = true)
        {
            Element parent = element?.Parent;
            while (scrollView == null && parent != null)
            {
                scrollView = parent as ScrollView;
                parent = parent.Parent;
            }

            if (scrollView == null)
            {
                return Task.CompletedTask;
            }

            if (!animated || duration <= 0)
            {
                return scrollView.ScrollToAsync(element, position, false);
            }

            var target = scrollView.GetScrollPositionForElement(element, position);
            var completion = new TaskCompletionSource<bool>();
            var animation = new Animation(y => scrollView.ScrollToAsync(target.X, y, false), scrollView.ScrollY, target.Y);
            animation.Commit(scrollView, nameof(ScrollIntoView), length: (uint)duration, finished: (value, cancelled) => completion.TrySetResult(!cancelled));

            return completion.Task;
        }
    }
}
