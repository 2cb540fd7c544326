/*
 * A plain pair of display text and identifier strings.
 */
namespace WelnoTix.WinForm.Controls
{
    public class ComboBoxItem
    {
        public string Text { get; set; }
        public string Id { get; set; }
    }
}
