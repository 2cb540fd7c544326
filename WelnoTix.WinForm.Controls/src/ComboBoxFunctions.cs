/*
 * Extension methods that fill combo boxes from string lists, dictionaries, the first column of a
 * SQL reader, or the named members of an enum. For BoundComboBox and FulltextComboBox, each fill
 * clears and then refills Items, ListItems and AllListItems in step, plus Ids from dictionary
 * keys, and sets the source flags; the BoundComboBox fills end with SaveSnapshot. Enum entries may
 * carry an EnumNumberSeparator suffix with the numeric value, which WithoutEnumNumber strips so
 * GetEnumValue can parse the name back. ShowFilteredList narrows the shown Items of a
 * FulltextComboBox to the ListItems matching its search text.
 */
using Microsoft.Data.SqlClient;
using System.Data;
using System.Reflection;
namespace WelnoTix.WinForm.Controls
{
    public static class ComboBoxFunctions
    {
        public const string EnumNumberSeparator = " ~ ";

        /// <summary>
        /// Converts an enum item text to value, removing any enum number and returns the name. 
        /// </summary>
        /// <param name="item">Enum item text</param>
        /// <returns>Enum name</returns>
        public static string WithoutEnumNumber(this string item)
        {
            if (string.IsNullOrEmpty(item))
            {
                return item ?? "";
            }
            // Cuts at the first separator, so "Red ~ 2" gives "Red"; null gives "" and text
            // without a separator comes back unchanged.
            int i = item.IndexOf(EnumNumberSeparator, StringComparison.Ordinal);
            if (i >= 0)
            {
                return item.Substring(0, i);
            }
            return item;
        }

        /// <summary>
        /// Null entries are skipped, and the blank first entry is added even if the list already
        /// has one.
        /// </summary>
        public static void FromStringList(this ComboBox cb, List<string> items, bool addEmptyItem = false)
        {
            cb.Items.Clear();
            if (addEmptyItem)
            {
                cb.Items.Add("");
            }
            foreach (var item in items)
            {
                if (item != null)
                {
                    cb.Items.Add(item);
                }
            }
        }

        public static void FromStringList(this BoundComboBox cb, List<string> items, bool addEmptyItem = false)
        {
            cb.AddEmptyItem = addEmptyItem;
            cb.Items.Clear();
            cb.ListItems.Clear();
            cb.AllListItems.Clear();
            if (addEmptyItem)
            {
                // Blank here means empty after trimming, so an entry made only of spaces also
                // stops the extra "" from being added.
                if (!items.Exists(x => x is not null && x.Trim() is "")) // Don't add if exists an empty in the list
                {
                    cb.Items.Add("");
                    cb.ListItems.Add("");
                    cb.AllListItems.Add("");
                }
            }
            foreach (var item in items)
            {
                if (item != null)
                {
                    cb.Items.Add(item);
                    cb.ListItems.Add(item);
                    cb.AllListItems.Add(item);
                }
            }
            cb.IsFromDictionary = false;
            // Called last, after the lists and IsFromDictionary hold their final values.
            cb.SaveSnapshot();
        }

        /// <summary>
        /// Fills like the BoundComboBox overload, but Ids is cleared too, both source flags end
        /// false and no snapshot is taken.
        /// </summary>
        public static void FromStringList(this FulltextComboBox cb, List<string> items, bool addEmptyItem = false)
        {
            cb.AddEmptyItem = addEmptyItem;
            cb.Items.Clear();
            cb.ListItems.Clear();
            cb.AllListItems.Clear();
            cb.Ids.Clear();
            cb.IsFromDictionary = false;

            if (addEmptyItem)
            {
                if (!items.Exists(x => x is not null && x.Trim() is "")) // Don't add if exists an empty in the list
                {
                    cb.Items.Add("");
                    cb.ListItems.Add("");
                    cb.AllListItems.Add("");
                }
            }

            foreach (var item in items)
            {
                if (item is null) continue;
                cb.Items.Add(item);
                cb.ListItems.Add(item);
                cb.AllListItems.Add(item);
            }

            cb.IsFromEnum = false;
        }

        public static void FromDictionary(this FulltextComboBox cb, Dictionary<string, string> items, bool addEmptyItem = false)
        {
            cb.AddEmptyItem = addEmptyItem;
            cb.IsFromDictionary = false;
            cb.Items.Clear();
            cb.ListItems.Clear();
            cb.AllListItems.Clear();
            cb.Ids.Clear();
            if (addEmptyItem)
            {
                // With addEmptyItem set, a null dictionary value makes Trim throw
                // NullReferenceException.
                if (!items.Any(x => x.Value.Trim() is "")) // Don't add if exists an empty in the list
                {
                    cb.Items.Add("");
                    cb.ListItems.Add("");
                    cb.AllListItems.Add("");
                    // The blank entry gets an empty id so that Ids[i] stays the key of Items[i]
                    // for every index.
                    cb.Ids.Add("");
                }
            }
            foreach (var item in items)
            {
                cb.Items.Add(item.Value);
                cb.ListItems.Add(item.Value);
                cb.AllListItems.Add(item.Value);
                cb.Ids.Add(item.Key);
            }
            cb.IsFromEnum = false;
            // IsFromDictionary becomes true only once all four lists are filled.
            cb.IsFromDictionary = true;
        }

        public static void FromDictionary(this BoundComboBox cb, Dictionary<string, string> items, bool addEmptyItem = false)
        {
            // Unlike the FulltextComboBox overload, the flag is set before filling, and a snapshot
            // is saved at the end.
            cb.IsFromDictionary = true;
            cb.AddEmptyItem = addEmptyItem;
            cb.Items.Clear();
            cb.ListItems.Clear();
            cb.AllListItems.Clear();
            cb.Ids.Clear();
            if (addEmptyItem)
            {
                if (!items.Any(x => x.Value.Trim() is "")) // Don't add if exists an empty in the list
                {
                    cb.Items.Add("");
                    cb.ListItems.Add("");
                    cb.AllListItems.Add("");
                    cb.Ids.Add("");
                }
            }
            foreach (var item in items)
            {
                cb.Items.Add(item.Value);
                cb.ListItems.Add(item.Value);
                cb.AllListItems.Add(item.Value);
                cb.Ids.Add(item.Key);
            }
            cb.SaveSnapshot();
        }

        public static void ShowFilteredList(this FulltextComboBox cb)
        {
            // Text that does not equal any non-empty list entry, ignoring case, becomes the new
            // search text. Text that equals an entry, as when one is chosen from the list, keeps
            // the old search text so the filter stays in place.
            if (!cb.ListItems.Any(x => x is not "" && x.ToUpper() == cb.Text.ToUpper()))
            {
                cb.SearchText = cb.Text;
            }
            else
            {
                if (cb.Text is "")
                {
                    cb.SearchText = "";
                }
            }
            var itemsToShow = new List<string>();
            if (cb.SearchText is not "")
            {
                // Matching is a case-insensitive substring test: with ListItems Apple and
                // Pineapple, typing "app" shows both, and a later call with the text "Apple" still
                // shows both.
                itemsToShow = cb.ListItems.Where(x => x.ToUpper().Contains(cb.SearchText.ToUpper())).ToList();
            }
            else
            {
                itemsToShow = cb.ListItems;
            }
            // Items is rebuilt from the chosen subset; ListItems itself stays the full list.
            cb.Items.Clear();
            foreach (var dataRow in itemsToShow)
            {
                cb.Items.Add(dataRow);
            }
        }

        public static void FromDataReader(this ComboBox cb, SqlDataReader dr, bool addEmptyItem = false)
        {
            // Clearing the ComboBox from any string
            cb.Items.Clear();
            if (addEmptyItem)
            {
                cb.Items.Add("");
            }
            while (dr.Read())
            {
                // Only the first column is read; each value is converted with ToString, so a
                // DBNull becomes an empty string.
                cb.Items.Add(dr[0].ToString());
            }
            // The reader is closed once every row has been read.
            dr.Close();
        }

        /// <summary>
        /// Fills an comboBox with a enum items
        /// </summary>
        /// <typeparam name="T">Enum</typeparam>
        /// <param name="cb">The comboBox</param>
        /// <param name="source">Enum</param>
        /// <param name="addEmptyItem">Add an empty item</param>
        /// <param name="addNumber">Adds the enum numeric value to the item as follows: ItemName ~ numeric</param>
        public static void FromEnum<T>(this ComboBox cb, T source, bool addEmptyItem = false, bool addNumber = false) where T : Enum
        {
            var enumType = typeof(T);
            // GetFields also returns the enum's instance value field, which the IsLiteral test
            // below skips, leaving only the named members.
            var fields = enumType.GetFields();
            // Items already in the box are kept; the enum entries are appended after them.
            if (addEmptyItem)
            {
                cb.Items.Add("");
            }
            foreach (var field in fields)
            {
                if (field.IsLiteral)
                {
                    // With addNumber, Red = 2 becomes "Red ~ 2"; the (int) unboxing throws
                    // InvalidCastException for an enum whose underlying type is not int.
                    cb.Items.Add(field.Name + (addNumber ? ComboBoxFunctions.EnumNumberSeparator + ((int)Enum.Parse(typeof(T), field.Name)).ToString() : ""));
                }
            }
        }
        /// <summary>
        /// Fills an comboBox with a enum items
        /// </summary>
        /// <typeparam name="T">Enum</typeparam>
        /// <param name="cb">The comboBox</param>
        /// <param name="source">Enum</param>
        /// <param name="addEmptyItem">Add an empty item</param>
        /// <param name="addNumber">Adds the enum numeric value to the item as follows: ItemName ~ numeric</param>
        public static void FromEnum<T>(this BoundComboBox cb, T source, bool addEmptyItem = false, bool addNumber = false) where T : Enum
        {
            var enumType = typeof(T);
            cb.Items.Clear();
            cb.ListItems.Clear();
            cb.AllListItems.Clear();
            cb.Ids.Clear();
            // The blank entry is added without a duplicate check and AddEmptyItem is left as it
            // was; Ids is cleared but not refilled.
            if (addEmptyItem)
            {
                cb.Items.Add("");
                cb.ListItems.Add("");
                cb.AllListItems.Add("");
            }
            var fields = enumType.GetFields();
            foreach (var field in fields)
            {
                if (field.IsLiteral)
                {
                    var item = field.Name + (addNumber ? ComboBoxFunctions.EnumNumberSeparator + ((int)Enum.Parse(enumType, field.Name)).ToString() : "");
                    cb.Items.Add(item);
                    cb.ListItems.Add(item);
                    cb.AllListItems.Add(item);
                }
            }
            cb.IsFromDictionary = false;
            // Both enum properties receive the enum's Type object, not the source value.
            cb.EnumSource = enumType;
            cb.EnumType = enumType;
            cb.SaveSnapshot();
        }
        /// <summary>
        /// Fills an comboBox with a enum items
        /// </summary>
        /// <typeparam name="T">Enum</typeparam>
        /// <param name="cb">The comboBox</param>
        /// <param name="source">Enum</param>
        /// <param name="addEmptyItem">Add an empty item</param>
        /// <param name="addNumber">Adds the enum numeric value to the item as follows: ItemName ~ numeric</param>
        public static void FromEnum<T>(this FulltextComboBox cb, T source, bool addEmptyItem = false, bool addNumber = false)
        {
            var enumType = typeof(T);
            cb.AddEmptyItem = addEmptyItem;
            cb.Items.Clear();
            cb.ListItems.Clear();
            cb.AllListItems.Clear();
            cb.Ids.Clear();
            cb.IsFromDictionary = false;
            // Keeps Items, ListItems and AllListItems in step for every entry.
            void addItem(string text)
            {
                cb.Items.Add(text);
                cb.ListItems.Add(text);
                cb.AllListItems.Add(text);
            }
            if (addEmptyItem)
            {
                addItem("");
            }
            var fields = enumType.GetFields();
            foreach (var field in fields)
            {
                if (field.IsLiteral)
                {
                    addItem(field.Name + (addNumber ? ComboBoxFunctions.EnumNumberSeparator + ((int)Enum.Parse(typeof(T), field.Name)).ToString() : ""));
                }
            }
            // IsFromEnum and EnumType are set only after the entries are in place.
            cb.IsFromEnum = true;
            cb.EnumType = enumType;
        }
        public static object GetEnumValue<T>(this FulltextComboBox cb) where T : Enum
        {
            // Drops any number suffix and parses the name case-sensitively, so "Red ~ 2" yields
            // Red boxed as object; blank or unknown text throws ArgumentException.
            return (T)Enum.Parse(typeof(T), cb.Text.WithoutEnumNumber());
        }
    }
}
