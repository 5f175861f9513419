// Stands in for the menu library: menus of items (text, label, data), submenus bound to items, open,
// close, go back, item-select and close events. One menu is open per player; nothing is drawn: the open
// menu is printed as "[pN menu] Title: 0) item 1) item ..." when it opens or changes, and the Host's
// "menu I" selects item I ("menu back" goes back, "menu close" closes).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CitizenFX.Core;
using CitizenFX.Core.StandIn;

namespace MenuAPI
{
    /// <summary>
    /// Keeps one open menu in a static field shared by every Menu, and prints nothing directly:
    /// adding, removing or clearing items, opening and closing all call Changed, which queues at
    /// most one print through Hooks.Post and prints only when the text differs from the last
    /// printed text. Show captures the caller's ExecutionContext, and Input (registered as the
    /// Host's menu input in the static constructor) runs back, close or select inside a copy of it.
    /// Select ignores disabled items and then opens the submenu bound to the item only if its menu
    /// is still open after OnItemSelect.
    /// </summary>
    public class MenuItem
    {
        public MenuItem(string text) : this(text, null) { }
        public MenuItem(string text, string description) { Text = text; Description = description; }

        public string Text { get; set; }
        public string Description { get; set; }
        public string Label { get; set; }
        public object ItemData { get; set; }
        public bool Enabled { get; set; } = true;
        public Menu ParentMenu { get; internal set; }
        public int Index => ParentMenu?.GetMenuItems().IndexOf(this) ?? -1;
    }

    public class Menu
    {
        public delegate void ItemSelectEvent(Menu menu, MenuItem menuItem, int itemIndex);
        public delegate void MenuClosedEvent(Menu menu);
        public delegate void MenuOpenedEvent(Menu menu);

        readonly List<MenuItem> _items = new List<MenuItem>();
        internal readonly Dictionary<MenuItem, Menu> Bound = new Dictionary<MenuItem, Menu>();

        public Menu(string name) : this(name, null) { }
        public Menu(string name, string subtitle) { MenuTitle = name; MenuSubtitle = subtitle; }

        public string MenuTitle { get; set; }
        public string MenuSubtitle { get; set; }
        public Menu ParentMenu { get; internal set; }
        public bool Visible => MenuController.Open == this;
        public int Size => _items.Count;
        public int CurrentIndex { get; set; }

        public event ItemSelectEvent OnItemSelect;
        public event MenuClosedEvent OnMenuClose;
        public event MenuOpenedEvent OnMenuOpen;

        public List<MenuItem> GetMenuItems() => _items.ToList();
        public MenuItem GetCurrentMenuItem() => _items.ElementAtOrDefault(CurrentIndex);

        public void AddMenuItem(MenuItem item)
        {
            item.ParentMenu = this;
            _items.Add(item);
            MenuController.Changed(this);
        }

        public void RemoveMenuItem(MenuItem item) { _items.Remove(item); MenuController.Changed(this); }
        public void RemoveMenuItem(int index) { if (index >= 0 && index < _items.Count) RemoveMenuItem(_items[index]); }
        public void ClearMenuItems() { _items.Clear(); CurrentIndex = 0; MenuController.Changed(this); }

        public void OpenMenu() => MenuController.Show(this);
        public void CloseMenu() { if (Visible) MenuController.Close(); }

        public void GoBack()
        {
            var parent = ParentMenu;
            CloseMenu();
            parent?.OpenMenu();
        }

        internal void Closed() => OnMenuClose?.Invoke(this);
        internal void Opened() => OnMenuOpen?.Invoke(this);

        internal void Select(int index)
        {
            var item = _items[index];
            if (!item.Enabled) return;
            CurrentIndex = index;
            OnItemSelect?.Invoke(this, item, index);
            if (Visible && Bound.TryGetValue(item, out var child)) MenuController.Show(child);
        }

        internal string Describe() =>
            $"{MenuTitle}: " + string.Join(" ", _items.Select((m, i) => $"{i}) {m.Text}" + (string.IsNullOrEmpty(m.Label) ? "" : $" [{m.Label}]")));
    }

    public static class MenuController
    {
        public enum MenuAlignmentOption { Left, Right }

        public static MenuAlignmentOption MenuAlignment { get; set; }
        public static Control MenuToggleKey { get; set; } = Control.InteractionMenu;
        public static bool EnableMenuToggleKeyOnController { get; set; } = true;
        public static bool DisableMenuButtons { get; set; }
        public static bool PreventExitingMenu { get; set; }
        public static Menu MainMenu { get; set; }
        public static List<Menu> Menus { get; } = new List<Menu>();

        internal static Menu Open;
        static ExecutionContext _context;
        static bool _flushQueued;
        static string _shown = "closed";

        static MenuController() => Hooks.MenuInput = Input;

        public static void AddMenu(Menu menu)
        {
            if (!Menus.Contains(menu)) Menus.Add(menu);
            if (MainMenu == null) MainMenu = menu;
        }

        public static void AddSubmenu(Menu parent, Menu child)
        {
            AddMenu(child);
            child.ParentMenu = parent;
        }

        public static void BindMenuItem(Menu parentMenu, Menu childMenu, MenuItem menuItem)
        {
            AddSubmenu(parentMenu, childMenu);
            parentMenu.Bound[menuItem] = childMenu;
        }

        public static bool IsAnyMenuOpen() => Open != null;
        public static Menu GetCurrentMenu() => Open;

        public static void CloseAllMenus() { if (Open != null) Close(); }

        internal static void Show(Menu menu)
        {
            AddMenu(menu);
            Open = menu;
            _context = ExecutionContext.Capture();
            menu.Opened();
            Changed(menu);
        }

        internal static void Close()
        {
            var m = Open;
            Open = null;
            m?.Closed();
            Changed(m);
        }

        /// <summary>Prints the open menu once the current work is done, if it differs from what was shown.</summary>
        internal static void Changed(Menu menu)
        {
            if (_flushQueued || (menu != Open && Open != null)) return;
            _flushQueued = true;
            Hooks.Post(() =>
            {
                _flushQueued = false;
                var now = Open?.Describe() ?? "closed";
                if (now != _shown) Hooks.Print("menu", now);
                _shown = now;
            });
        }

        static string Input(string arg)
        {
            var menu = Open;
            if (menu == null) return "no menu open";
            Action act;
            if (arg == "back") act = menu.GoBack;
            else if (arg == "close") act = menu.CloseMenu;
            else if (int.TryParse(arg, out var i) && i >= 0 && i < menu.Size) act = () => menu.Select(i);
            else return $"no item {arg} in {menu.MenuTitle}";
            try
            {
                if (_context != null) ExecutionContext.Run(_context.CreateCopy(), _ => act(), null);
                else act();
            }
            catch (Exception e) { Hooks.Print("menu", "error: " + e.Message); }
            return null;
        }
    }
}
