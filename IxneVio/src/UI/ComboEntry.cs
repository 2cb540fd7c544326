namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>Eintrag für Auswahllisten: angezeigter Text und zugehöriger Wert.</summary>
    internal sealed class ComboEntry<T>
    {
        public ComboEntry(string text, T value)
        {
            Text = text;
            Value = value;
        }

        public string Text { get; }
        public T Value { get; }
        /// <summary>
        /// The list shows Text, because ToString supplies the displayed label.
        /// </summary>
        public override string ToString() => Text;
    }
}
