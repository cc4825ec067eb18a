// Stand-in for Android.Views menus (IMenu, IMenuItem, ShowAsAction) of Mono.Android: a plain list of items.
using System;
using System.Collections.Generic;
using Android.Graphics.Drawables;
using Java.Lang;

namespace Android.Views
{
    [Flags]
    public enum ShowAsAction { Never = 0, IfRoom = 1, Always = 2, WithText = 4, CollapseActionView = 8 }

    public interface IMenu
    {
        int Size();
        IMenuItem GetItem(int index);
        IMenuItem Add(int groupId, int itemId, int order, string title);
        IMenuItem Add(int groupId, int itemId, int order, ICharSequence title);
        void Clear();
    }

    public interface IMenuItem
    {
        int GroupId { get; }
        int ItemId { get; }
        int Order { get; }
        ICharSequence TitleFormatted { get; }
        Drawable Icon { get; }
        bool IsVisible { get; }
        bool HasSubMenu { get; }
        IMenuItem SetTitle(string title);
        IMenuItem SetIcon(Drawable icon);
        IMenuItem SetVisible(bool visible);
        void SetShowAsAction(ShowAsAction actionEnum);
    }

    internal class Menu : Java.Lang.Object, IMenu
    {
        internal readonly List<MenuItem> Items = new List<MenuItem>();

        public int Size() => Items.Count;

        public IMenuItem GetItem(int index) => Items[index];

        public IMenuItem Add(int groupId, int itemId, int order, ICharSequence title) => Add(groupId, itemId, order, title?.ToString());

        public IMenuItem Add(int groupId, int itemId, int order, string title)
        {
            var item = new MenuItem { GroupId = groupId, ItemId = itemId, Order = order, Title = title };
            Items.Insert(Items.FindLastIndex(i => i.Order <= order) + 1, item);
            return item;
        }

        public void Clear() => Items.Clear();
    }

    internal class MenuItem : Java.Lang.Object, IMenuItem
    {
        internal string Title;
        public int GroupId { get; set; }
        public int ItemId { get; set; }
        public int Order { get; set; }
        public ICharSequence TitleFormatted => Title == null ? null : new Java.Lang.String(Title);
        public Drawable Icon { get; private set; }
        public bool IsVisible { get; private set; } = true;
        public bool HasSubMenu => false;

        public IMenuItem SetTitle(string title)
        {
            Title = title;
            return this;
        }

        public IMenuItem SetIcon(Drawable icon)
        {
            Icon = icon;
            return this;
        }

        public IMenuItem SetVisible(bool visible)
        {
            IsVisible = visible;
            return this;
        }

        public void SetShowAsAction(ShowAsAction actionEnum)
        {
        }
    }
}
