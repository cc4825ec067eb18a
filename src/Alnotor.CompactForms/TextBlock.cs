using System;
using System.Text.RegularExpressions;
using Android.Widget;

namespace Alnotor.CompactForms
{
    /// <summary>Rich text support: links in texts are handed to the app through OnUrlDirection (url, MIME type).</summary>
    public static class TextBlock
    {
        public static event Action<string, string> OnUrlDirection;

        public static void OpenUrl(string url, string mimeType = null)
        {
            OnUrlDirection?.Invoke(url, mimeType);
        }

        /// <summary>Shows an HTML text in the view; a click on it opens its link (href, MIME type from type).</summary>
        public static void SetText(TextView view, string text)
        {
            view.Text = MessageBox.PlainText(text);
            var link = Regex.Match(text ?? "", "<a\\s[^>]*?href\\s*=\\s*\"([^\"]*)\"[^>]*>", RegexOptions.IgnoreCase);
            if (link.Success)
            {
                var type = Regex.Match(link.Value, "type\\s*=\\s*\"([^\"]*)\"");
                view.Click += (s, e) => OpenUrl(link.Groups[1].Value, type.Success ? type.Groups[1].Value : null);
            }
        }

        public static void ClearCache()
        {
        }
    }
}
