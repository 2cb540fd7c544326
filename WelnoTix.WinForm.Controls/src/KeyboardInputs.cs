/*
 * Command ties a display name and a callback to an optional key combination described by
 * KeyPressed, and Execute runs the callback.
 */
using System.Windows.Forms;

namespace WelnoTix.WinForm.Controls
{
    public class Command
    {
        /// <summary>
        /// Commands built without a key keep this default: KeyCode None and no modifiers.
        /// </summary>
        public KeyPressed KeyPressed { get; set; } = new KeyPressed();
        public Command(string name, Action callBack, bool isDefault = false)
        {
            this.Name = name;
            this.Default = isDefault;
            this.DoIt = callBack;
        }
        public Command(string name, Action callBack, KeyPressed keyPressed, bool isDefault = false)
        {
            // The key is appended to the name in the order Ctrl, Alt, Shift, so "Save" with Ctrl
            // and Keys.S becomes "Save (Ctrl-S)".
            this.Name = name + " (" + (keyPressed.Ctrl ? "Ctrl-" : "") + (keyPressed.Alt ? "Alt-" : "") + (keyPressed.Shift ? "Shift-" : "") + keyPressed.KeyCode + ")";
            this.Default = isDefault;
            this.DoIt = callBack;
            this.KeyPressed = keyPressed;
        }
        public bool Default { get; }
        public string Name { get; }
        private Action DoIt { get; set; }
        public void Execute()
        {
            try
            {
                // Exceptions from the callback reach the caller unchanged; a null callback throws
                // NullReferenceException.
                this.DoIt();
            }
            catch (Exception)
            {
                throw;
            }
        }
    }
    public class KeyPressed
    {
        public Keys KeyCode
        {
            get;
            set;
        }
        public bool Shift
        {
            get;
            set;
        }
        public bool Ctrl
        {
            get;
            set;
        }
        public bool Alt { get; set; }
    }
}
