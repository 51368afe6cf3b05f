/*
 * Makes the registered toggle-button menus and tree view items act as one exclusive selection.
 * Checking a menu unchecks the other menus and deselects every known tree item, and selecting a
 * tree item unchecks all menus. The name of the last checked menu is kept, so that unchecking that
 * menu directly checks it again. That name is cleared before a tree selection unchecks the menus,
 * which lets them turn off. When no items were added by hand, tree items are gathered from the
 * tree passed to SetTreeView on the first menu check, so SetTreeView has to be called before that.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using PCMigration.Service;
using PCMigration.Tools;

namespace PCMigration.Service
{
    public class MenuStateManager
    {
        List<ToggleButton> menus;
        List<TreeViewItem> treeviewItems;
        public static MenuStateManager Instance = new MenuStateManager();
        /// <summary>
        /// Set before the scan starts, so the visual tree is searched at most once, even when the
        /// search finds no items.
        /// </summary>
        bool treeViewInited = false;
        TreeView tree = null;
        string currentMenu = "";
        MenuStateManager()
        {
            menus = new List<ToggleButton>();
            treeviewItems = new List<TreeViewItem>();
        }
        public void SetTreeView(TreeView treeView)
        {
            tree = treeView;
        }
        public void AddMenu(ToggleButton menu)
        {
            menu.Checked += MenuStateChanged;
            menu.Unchecked += MenuStateChanged;
            menus.Add(menu);
        }
        public void AddItem(TreeViewItem item)
        {
            item.Selected += ItemStateChanged;
            item.Unselected += ItemStateChanged;
            treeviewItems.Add(item);
        }
        private void ItemStateChanged(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent.Name == "Selected")
            {
                // Cleared first so that the Unchecked events raised by the loop below do not match
                // a current menu and check it again.
                currentMenu = "";
                foreach (var menu in menus)
                {
                    menu.IsChecked = false;
                }
            }
        }
        void InitTreeViewItems()
        {
            treeViewInited = true;
            List<TreeViewItem> items = new List<TreeViewItem>();
            // Each item found in the visual tree is passed through AddItem, so it gets the same
            // Selected and Unselected handlers as items added by hand.
            CommonTools.FindVisualChild(tree, items);
            for (int i = 0; i < items.Count; i++)
            {
                AddItem(items[i]);
            }
        }
        private void MenuStateChanged(object sender, RoutedEventArgs e)
        {
            if (e.RoutedEvent.Name == "Checked")
            {
                if (treeviewItems.Count == 0 && !treeViewInited)
                    InitTreeViewItems();
                foreach (var item in treeviewItems)
                {
                    item.IsSelected = false;
                }
                // This local hides the field. The field is updated next, before the other menus
                // are unchecked, so their Unchecked events see a different name and let them
                // switch off.
                var currentMenu = sender as ToggleButton;
                if (currentMenu == null)
                    return;
                this.currentMenu = currentMenu.Name;
                foreach (var menu in menus)
                {
                    if (menu.Name != currentMenu.Name && menu.IsChecked.Value)
                    {
                        menu.IsChecked = false;
                    }
                }
            }
            else if (e.RoutedEvent.Name == "Unchecked")
            {
                var cm = sender as ToggleButton;
                if (cm == null)
                    return;
                // Only the menu recorded as current is forced back on, so a click cannot leave
                // every menu off. For example, with "a" current, clicking "a" again checks it
                // again.
                if (cm.Name == currentMenu)
                {
                    foreach (var menu in menus)
                    {
                        if (menu.Name == cm.Name)
                        {
                            menu.IsChecked = true;
                        }
                    }
                }
            }
        }
    }
}
