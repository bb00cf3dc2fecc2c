// Stand-in for the Universal Deep Linking plug-in (the phone opening a link, not rebuilt): the host
// calls Activate with the link's URL; a missing query key gives null.
using System;
using System.Collections.Specialized;
using System.Web;

namespace ImaginationOverflow.UniversalDeepLinking
{
    public delegate void LinkActivationHandler(LinkActivation s);

    public class LinkActivation
    {
        public NameValueCollection QueryString;
    }

    public class DeepLinkManager
    {
        public static DeepLinkManager Instance = new DeepLinkManager();
        public event LinkActivationHandler LinkActivated;

        public void Activate(string url) =>
            LinkActivated?.Invoke(new LinkActivation { QueryString = HttpUtility.ParseQueryString(new Uri(url).Query) });
    }
}
