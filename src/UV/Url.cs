using System;

namespace UV
{
    /// <summary>
    /// A URL that query fields are added to (escaped); reads as its string.
    /// </summary>
    public class Url
    {
        private string url;

        public Url(string url)
        {
            this.url = url;
        }

        public void AddField(string name, string value)
        {
            url += (url.Contains("?") ? "&" : "?") + Uri.EscapeDataString(name) + "=" + Uri.EscapeDataString(value ?? string.Empty);
        }

        public override string ToString()
        {
            return url;
        }

        public static implicit operator Url(string url)
        {
            return new Url(url);
        }

        public static implicit operator string(Url url)
        {
            return url == null ? null : url.url;
        }
    }
}
