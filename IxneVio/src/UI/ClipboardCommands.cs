/*
 * Builds one clipboard data object holding a file drop list, plain text, or both, and places it on
 * the clipboard.
 */
using System.Collections.Specialized;
using System.Collections.Generic;
using System.Windows.Forms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    internal static class ClipboardCommands
    {
        public static void Copy(IReadOnlyCollection<string> files, string text)
        {
            var data = new DataObject();

            if (files.Count > 0)
            {
                // Copies the files to the clipboard as "File drop" format
                var fileList = new StringCollection();
                foreach (string file in files)
                {
                    fileList.Add(file);
                }

                data.SetFileDropList(fileList);
            }

            if (!string.IsNullOrEmpty(text))
            {
                data.SetText(text);
            }

            // With no files and no text the clipboard is left untouched rather than cleared.
            if (files.Count == 0 && string.IsNullOrEmpty(text))
            {
                return;
            }

            // Passing true keeps the data on the clipboard after the application exits.
            Clipboard.SetDataObject(data, true);
        }
    }
}
