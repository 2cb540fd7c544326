/*
 * Describes one named template value with its type, optional pixel size and content type; every
 * Create overload delegates to the five-argument factory, passing 0 for width and height.
 */
namespace WelnoTix.ObjectExtensions;

public class Variable
{
    public string Name { get; set; } = "";
    public string Value { get; set; } = "";
    public VariableType Type { get; set; } = VariableType.Text;
    public int? Width { get; set; }
    public int? Height { get; set; }
    public string ContentType { get; set; } = string.Empty;

    public static Variable Create(string name, string value)
    {
        return Create(name, value, VariableType.Text, 0, 0);
    }

    public static Variable Create(string name, int value)
    {
        return Create(name, value.ToString(), VariableType.Text, 0, 0);
    }
    public static Variable Create(string name, string value, VariableType type)
    {
        return Create(name, value, type, 0, 0);
    }

    public static Variable Create(string name, string value, VariableType type, int width, int heigth)
    {
        switch (type)
        {
            case VariableType.InlineImage:
                // For InlineImage the value is a file path whose bytes are stored as Base64, so
                // Value no longer holds the path; an unreadable file throws.
                byte[] bytes = File.ReadAllBytes(value);
                String file = Convert.ToBase64String(bytes);
                return new Variable() { Name = name, Value = file, Type = type };
            case VariableType.Barcode_Code39:
                // Only barcodes keep the size, so one made through a shorter overload gets 0, not
                // null.
                return new Variable() { Name = name, Value = value, Type = type, Width = width, Height = heigth };
            default:
                return new Variable() { Name = name, Value = value, Type = type };
        }
    }

}
