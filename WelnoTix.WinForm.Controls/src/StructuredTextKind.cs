/*
 * Names the two structured text formats, XML and JSON, with fixed values.
 */
namespace WelnoTix.WinForm.Controls
{
    public enum StructuredTextKind
    {
        Xml = 0,
        Json = 1
    }
}
