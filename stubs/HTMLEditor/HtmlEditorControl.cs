// Stand-in for the HTMLEditor library (a WinForms WYSIWYG HTML editor control), which no package
// registry serves. It has only the members that WelnoTix.WinForm.Controls.frmHTMLEdit calls, and
// edits the HTML as source text in a plain multi-line box instead of rendering it.

using System;
using System.Drawing;
using System.Windows.Forms;

namespace HTMLEditor
{
    public class HtmlEditorControl : UserControl
    {
        private readonly TextBox source;

        public HtmlEditorControl()
        {
            source = new TextBox
            {
                Multiline = true,
                AcceptsReturn = true,
                AcceptsTab = true,
                ScrollBars = ScrollBars.Both,
                WordWrap = false,
                Dock = DockStyle.Fill,
                Font = new Font(FontFamily.GenericMonospace, 10F),
            };
            Controls.Add(source);
        }

        /// <summary>The whole HTML document being edited. Line breaks come back as CR+LF.</summary>
        public string Html
        {
            get => source.Text;
            set
            {
                source.Text = (value ?? "").Replace("\r\n", "\n").Replace("\n", "\r\n");
                source.Select(0, 0);
                source.ClearUndo();
            }
        }
    }
}
