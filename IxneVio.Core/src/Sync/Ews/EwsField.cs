using System.Xml.Linq;

namespace WelnoTix.MailClient.IxneVio.Sync.Ews;

/// <summary>
/// One EWS <c>SetItemField</c> entry: the URI of the property plus the
/// caller-built <c>Value</c> node.
/// </summary>
/// <remarks>
/// The element is held by reference and must not be mutated after it is used
/// to build a request.
/// </remarks>
public sealed record EwsField
{
    /// <summary>
    /// Record equality compares these XElement properties by reference, not by XML content.
    /// </summary>
    public XElement Uri { get; init; }
    public XElement Value { get; init; }
    public bool CreateOnly { get; init; }
    /// <summary>
    /// CreateOnly defaults to false, so a field built without it applies to updates as well as
    /// creation.
    /// </summary>
    public EwsField(XElement Uri, XElement Value, bool CreateOnly = false)
    {
        this.Uri = Uri;
        this.Value = Value;
        this.CreateOnly = CreateOnly;
    }

    /// <summary>
    /// Outputs follow constructor order, so positional patterns and tuple deconstruction line up
    /// with the parameters.
    /// </summary>
    public void Deconstruct(out XElement Uri, out XElement Value, out bool CreateOnly)
    {
        Uri = this.Uri;
        Value = this.Value;
        CreateOnly = this.CreateOnly;
    }
}
