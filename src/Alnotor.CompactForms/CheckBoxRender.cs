using Android.Content;

namespace Alnotor.CompactForms
{
    /// <summary>Check box images of the forms, prepared once per start.</summary>
    public class CheckBoxRender
    {
        public static CheckBoxRender Instance { get; } = new CheckBoxRender();

        public bool Initialized { get; private set; }

        public void InitializeBitmaps(Context context)
        {
            Initialized = context != null;
        }
    }
}
