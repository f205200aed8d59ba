/*
 * SocialNetworkProvider describes a social network login option: ID, name, login URL, site URL and
 * logo. Setting Logo to a new value also loads LogoImage through XImageManager, so LogoImage
 * follows Logo.
 */
using ElviRix.Service;
using System;
namespace ElviRix
{
    [Windows.Foundation.Metadata.Version(589826u)]
    internal sealed partial class SocialNetworkProvider : ISNSProviderClass
    {
        private string _logo;

        public string ID { get; set; }
        public string Name { get; set; }
        public string LoginUrl { get; set; }
        public string Url { get; set; }
        public XImage2 LogoImage { get; set; }

        internal SocialNetworkProvider()
        {
        }

        public string Logo
        {
            get
            {
                return this._logo;
            }
            internal set
            {
                // Setting the same URL again skips the reload; setting null to replace a non-null
                // value still calls GetSocialLogoData with null.
                if (this._logo != value)
                {
                    this._logo = value;
                    this.GetSocialLogoData(this._logo);
                }
            }
        }

        private void GetSocialLogoData(string logoUrl)
        {
            this.LogoImage = XImageManager.GetXImage(logoUrl);
        }
    }
}
