namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// Ein Knoten im Inhaltsverzeichnis des Hilfefensters: <see cref="Id"/> ist der
/// Hilfeanker, etwa "MainForm#mailModule".
/// </summary>
public sealed class HelpNode
{
    public HelpNode(string id, string name)
    {
        Id = id;
        Name = name;
    }

    public string Id { get; }
    public string Name { get; }
    /// <summary>
    /// Children start empty, so a leaf node has an empty list, never null.
    /// </summary>
    public List<HelpNode> Children { get; } = [];
}
