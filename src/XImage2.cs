/*
 * Wraps an image URL as a Uri. The constructor throws if the string is null or not an absolute
 * URI.
 */
using System;
using System.Runtime.InteropServices;
using Windows.Foundation.Metadata;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    [Activatable(typeof(IXImageFactory), 589826u)]
    internal sealed partial class XImage2 : IXImageClass
    {
        public XImage2([In] string photoUrl)
        {
            this.Url = new Uri(photoUrl);
        }

        public Uri Url { get; set; }
    }
}
