/*
 * Extends Label with a bindable DataLinkType that holds a LinkType value and defaults to None.
 */
using Xamarin.Forms;

namespace Common.Core.Controls
{
    public class LinkDetectingLabel : Label
    {
        public LinkType DataLinkType
        {
            get { return (LinkType)GetValue(DataLinkTypeProperty); }
            set { SetValue(DataLinkTypeProperty, value); }
        }

        /// <summary>
        /// All is the first member and so has value 0. An unset LinkType variable is therefore All,
        /// while the bindable property starts at None.
        /// </summary>
        public enum LinkType
        {
            All,
            Email,
            Map,
            None,
            Phone,
            Url
        };

        public static readonly BindableProperty DataLinkTypeProperty = BindableProperty.Create(
            "DataLinkType",
            typeof(LinkType),
            typeof(LinkDetectingLabel),
            LinkType.None);
    }
}
