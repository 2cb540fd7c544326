/*
 * Extension methods that shift the selected rows of a SearchableListView's inner list, or the
 * selected entries of a ListBox, one place up or down, and that refill a ListBox from strings.
 * Each move method acts only when something is selected and the outermost selected item is not
 * already at the end it is moving toward, so the selection moves as one block.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace WelnoTix.WinForm.Controls
{
    public static class ListFunctions
    {
        /// <summary>
        /// The values double as index offsets: -1 for Up and +1 for Down.
        /// </summary>
        public enum MoveDirection { Up = -1, Down = 1 }
        public static void MoveItems(this SearchableListView lv, MoveDirection direction)
        {
            int offset = (int)direction;
            var lvData = lv.lvData;
            if (lvData.SelectedItems.Count > 0)
            {
                // For example, with rows 3 and 4 selected in a 5-row list, Down does nothing
                // because the last selected index, 4, equals Count - 1.
                if ((direction == MoveDirection.Down
                    && lvData.SelectedItems[(lvData.SelectedItems.Count - 1)].Index < lvData.Items.Count - 1)
                    || (direction == MoveDirection.Up && lvData.SelectedItems[0].Index > 0))
                {
                    var selected = lvData.SelectedItems.Cast<ListViewItem>().ToList();
                    // Moving down goes last-first so each target slot is freed first. For rows 1
                    // and 2, row 2 goes to 3, then row 1 goes to 2.
                    if (direction == MoveDirection.Down)
                        selected.Reverse();
                    foreach (ListViewItem lvItem in selected)
                    {
                        // The target is taken before RemoveAt, because removal changes the item's
                        // Index.
                        int targetIndex = lvItem.Index + offset;
                        lvData.Items.RemoveAt(lvItem.Index);
                        lvData.Items.Insert(targetIndex, lvItem);
                    }
                }
            }
        }
        public static void MoveItems(this ListBox listBox, MoveDirection direction)
        {
            int offset = (int)direction;
            if (listBox.SelectedItems.Count > 0)
            {
                if ((direction == MoveDirection.Down
                    && listBox.Items.IndexOf(listBox.SelectedItems[listBox.SelectedItems.Count - 1]) < listBox.Items.Count - 1)
                    || (direction == MoveDirection.Up && listBox.Items.IndexOf(listBox.SelectedItems[0]) > 0))
                {
                    List<string> items = new List<string>();

                    // The selection is copied as text before Items changes.
                    foreach (var item in listBox.SelectedItems)
                        items.Add(item.ToString());
                    var ordered = new List<string>(items);
                    if (direction == MoveDirection.Down)
                        ordered.Reverse();
                    foreach (var item in ordered)
                    {
                        int index = listBox.Items.IndexOf(item);
                        int targetIndex = index + offset;
                        listBox.Items.RemoveAt(index);
                        listBox.Items.Insert(targetIndex, item);
                    }
                    // Each moved entry is selected again at its new position.
                    foreach (var item in items)
                        listBox.SetSelected(listBox.Items.IndexOf(item), true);
                }
            }
        }
        public static void FromStringList(this ListBox lb, List<string> items)
        {
            // Any earlier entries are replaced rather than added to.
            lb.Items.Clear();
            foreach (var item in items)
                lb.Items.Add(item);
        }
    }
}
