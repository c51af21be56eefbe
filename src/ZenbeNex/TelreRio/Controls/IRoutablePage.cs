/*
 * Describes a page reachable by route name, carrying a parameter and extra data that can be
 * replaced through UpdateRouteParameter.
 */
namespace ZenbeNex.TelreRio.Controls
{
    public interface IRoutablePage
    {
        string RouteName { get; }

        object RouteParameter { get; }

        object RouteParameterData { get;  }

        void UpdateRouteParameter(object routeParameter, object routeParameterData);
    }
}
