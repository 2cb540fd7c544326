namespace WelnoTix.XmlDbFramework;

/// <summary>
/// Marker for the XML database contexts (see <see cref="XmlDbContext"/>).
/// </summary>
public interface IXmlDbContext
{
}
