/*
 * Walks a view tree depth-first, replacing each TextView's text with LR.Get of it, and recurses
 * into every ViewGroup's children.
 */
using Android.Views;
using Android.Widget;

namespace Alnotor.Warehouse.Compact.Localization
{
    public static class LocalizationExtensions
    {
        /// <summary>Translates the texts of the view and all its children (LR.Get).</summary>
        public static void LocalizeView(this View view)
        {
            // Empty or null texts are skipped, so no lookup is made for them.
            if (view is TextView textView && !string.IsNullOrEmpty(textView.Text))
                textView.Text = LR.Get(textView.Text);
            if (view is ViewGroup group)
            {
                for (int i = 0; i < group.ChildCount; i++)
                    group.GetChildAt(i).LocalizeView();
            }
        }
    }
}
