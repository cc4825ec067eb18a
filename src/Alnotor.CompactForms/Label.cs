using Android.Content;
using Android.Widget;

namespace Alnotor.CompactForms
{
    /// <summary>A text view of the forms framework (used in the app's layouts).</summary>
    public class Label : TextView
    {
        public Label(Context context)
            : base(context)
        {
        }
    }
}
