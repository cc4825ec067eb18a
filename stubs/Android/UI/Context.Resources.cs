// Stand-in for the resources half of Android.Content.Context (Resources, strings, drawables, theme); the core half is Core/Content.cs.
using Android.Content.Res;

namespace Android.Content
{
    public abstract partial class Context
    {
        Resources.Theme theme;

        public virtual Resources Resources => Resources.System;

        public virtual AssetManager Assets => Resources.Assets;

        public virtual Resources.Theme Theme => theme ?? (theme = new Resources.Theme());

        public virtual void SetTheme(int resid)
        {
            Theme.ApplyStyle(resid, true);
        }

        public string GetString(int resId) => Resources.GetString(resId);

        public string GetString(int resId, params Java.Lang.Object[] formatArgs) => Resources.GetString(resId, formatArgs);
    }
}
