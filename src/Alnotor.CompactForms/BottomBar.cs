using Android.Content;
using Android.Widget;

namespace Alnotor.CompactForms
{
    /// <summary>The bottom button bar under the form area.</summary>
    public class BottomBar : LinearLayout
    {
        public BottomBar(Context context)
            : base(context)
        {
            Orientation = Orientation.Horizontal;
        }
    }
}
