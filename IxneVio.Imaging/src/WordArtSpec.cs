namespace WelnoTix.MailClient.IxneVio.Imaging;

/// <summary>
/// Rendering recipe of a WordArt object, so the object can be reopened and re-rendered.
/// </summary>
public sealed class WordArtSpec
{
	public string Text { get; set; } = string.Empty;
	public string Family { get; set; } = "Segoe UI";
	public bool Bold { get; set; } = true;
	public bool Italic { get; set; }
	/// <summary>
	/// Size is in the renderer's own units.
	/// </summary>
	public int Size { get; set; } = 64;
	public int Style { get; set; }
	public WordArtShape Shape { get; set; }
}
