using System;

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

        public static void ClearCache()
        {
        }
    }
}
