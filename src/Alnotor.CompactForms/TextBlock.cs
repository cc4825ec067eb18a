using System;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using Android.Widget;

namespace Alnotor.CompactForms
{
    /// <summary>Rich text support: links in texts are handed to the app through OnUrlDirection (url, MIME type).</summary>
    public static class TextBlock
    {
        public static event Action<string, string> OnUrlDirection;

        /// <summary>
        /// Keyed weakly by view, so the stored handler neither keeps the view alive nor outlives
        /// it, and it can be found to remove.
        /// </summary>
        private static readonly ConditionalWeakTable<TextView, EventHandler> _linkHandlers = new ConditionalWeakTable<TextView, EventHandler>();

        public static void OpenUrl(string url, string mimeType = null)
        {
            OnUrlDirection?.Invoke(url, mimeType);
        }

        /// <summary>Shows an HTML text in the view; a click on it opens its link (href, MIME type from type).</summary>
        public static void SetText(TextView view, string text)
        {
            view.Text = MessageBox.PlainText(text);
            // The previous link handler is removed, so repeated SetText calls do not stack click
            // handlers.
            if (_linkHandlers.TryGetValue(view, out var oldHandler))
            {
                view.Click -= oldHandler;
                _linkHandlers.Remove(view);
            }
            // Only the first link counts, and a click anywhere on the view opens it.
            var link = Regex.Match(text ?? "", "<a\\s[^>]*?href\\s*=\\s*\"([^\"]*)\"[^>]*>", RegexOptions.IgnoreCase);
            if (link.Success)
            {
                // The MIME type comes from the type attribute in that same tag, or null when there
                // is none.
                var type = Regex.Match(link.Value, "type\\s*=\\s*\"([^\"]*)\"");
                EventHandler handler = (s, e) => OpenUrl(link.Groups[1].Value, type.Success ? type.Groups[1].Value : null);
                view.Click += handler;
                _linkHandlers.Add(view, handler);
            }
        }

        public static void ClearCache()
        {
        }
    }
}
