/*
 * Data shapes for the MobileApp part of CodebookModel, which maps the MobileApp_V4 JSON field.
 * They describe grouped menu items, home banner slides and keyed text content. The menu item Type
 * is a plain string, so an unexpected value reaches whatever code interprets it rather than
 * failing when the data is read.
 */
using System.Collections.Generic;

namespace ZenbeNex.TelreRio.Models
{
    public class MobileAppCodes
    {
        public IEnumerable<MobileAppMenuItemGroup> MenuGroups { get; set; }

        public MobileAppHomeBanner HomeBanner { get; set; }

        public IEnumerable<MobileAppContentItem> ContentItems { get; set; }
    }

    public class MobileAppMenuItemGroup
    {
        public string Id { get; set; }

        public IEnumerable<MobileAppMenuItem> Items { get; set; }
    }

    /// <summary>
    /// Can have multiple types.
    /// E.g: BarcodeSmall, ClubList, Link, ExternalLink, Contact
    /// </summary>
    public class MobileAppMenuItem
    {
        public string Type { get; set; }

        public string Title { get; set; }

        public string Glyph { get; set; }

        public string RouteName { get; set; }

        /// <summary>
        /// Additional route parameter.
        /// Single value or JSON object.
        /// </summary>
        public string RouteParameter { get; set; }

        /// <summary>
        /// Additional route parameter.
        /// Key value pairs.
        /// </summary>
        public string RouteParameterData { get; set; }
    }

    public class MobileAppHomeBanner
    {
        public IEnumerable<MobileAppBanner> Slides { get; set; }
    }

    public class MobileAppBanner
    {
        /// <summary>
        /// Read as given, with no validation or default.
        /// </summary>
        public double HeightRatio { get; set; }

        public string ImageUrl { get; set; }

        public string RouteName { get; set; }

        public string RouteParameter { get; set; }
    }

    public class MobileAppContentItem
    {
        /// <summary>
        /// Key/content pairs, looked up by Key.
        /// </summary>
        public string Key { get; set; }

        public string Content { get; set; }
    }
}
