// Stand-in for the BarcodeStandard package (namespace BarcodeStandard, BarcodeLib's SkiaSharp release),
// which no registry serves here. Only what the callers use: Barcode.ImageFormat and
// Barcode.Encode(Type, data, width, height) for Code 39. It draws the real symbol.
using SkiaSharp;

namespace BarcodeStandard;

/// <summary>The symbologies the callers encode.</summary>
public enum Type
{
    Code39
}

/// <summary>Encodes text as a barcode and draws it as black bars on white.</summary>
public class Barcode
{
    /// <summary>Default size when the caller passes no width or height.</summary>
    private const int DefaultHeight = 150;
    private const int DefaultModuleWidth = 2;

    // Code 39: nine elements per character (bar, space, bar, … , bar); '1' marks a wide element.
    private static readonly Dictionary<char, string> Code39Patterns = new()
    {
        ['0'] = "000110100", ['1'] = "100100001", ['2'] = "001100001", ['3'] = "101100000", ['4'] = "000110001",
        ['5'] = "100110000", ['6'] = "001110000", ['7'] = "000100101", ['8'] = "100100100", ['9'] = "001100100",
        ['A'] = "100001001", ['B'] = "001001001", ['C'] = "101001000", ['D'] = "000011001", ['E'] = "100011000",
        ['F'] = "001011000", ['G'] = "000001101", ['H'] = "100001100", ['I'] = "001001100", ['J'] = "000011100",
        ['K'] = "100000011", ['L'] = "001000011", ['M'] = "101000010", ['N'] = "000010011", ['O'] = "100010010",
        ['P'] = "001010010", ['Q'] = "000000111", ['R'] = "100000110", ['S'] = "001000110", ['T'] = "000010110",
        ['U'] = "110000001", ['V'] = "011000001", ['W'] = "111000000", ['X'] = "010010001", ['Y'] = "110010000",
        ['Z'] = "011010000", ['-'] = "010000101", ['.'] = "110000100", [' '] = "011000100", ['$'] = "010101000",
        ['/'] = "010100010", ['+'] = "010001010", ['%'] = "000101010", ['*'] = "010010100",
    };

    public SKEncodedImageFormat ImageFormat { get; set; } = SKEncodedImageFormat.Jpeg;

    /// <summary>
    /// Encodes <paramref name="data"/> and draws it <paramref name="width"/> × <paramref name="height"/> pixels,
    /// the bars centred; 0 takes two pixels per module and the default height.
    /// </summary>
    public SKImage Encode(Type type, string data, int width, int height)
    {
        var modules = type switch
        {
            Type.Code39 => EncodeCode39(data),
            _ => throw new NotSupportedException(type.ToString())
        };

        if (width <= 0) width = modules.Length * DefaultModuleWidth;
        if (height <= 0) height = DefaultHeight;
        var moduleWidth = width / modules.Length;
        if (moduleWidth <= 0)
            throw new ArgumentException("Image size specified not large enough to draw image. (Bar size determined to be less than 1 pixel)");
        var left = (width - moduleWidth * modules.Length) / 2;

        using var surface = SKSurface.Create(new SKImageInfo(width, height));
        var canvas = surface.Canvas;
        canvas.Clear(SKColors.White);
        using var paint = new SKPaint { Color = SKColors.Black, IsAntialias = false, Style = SKPaintStyle.Fill };
        for (var i = 0; i < modules.Length; i++)
            if (modules[i] == '1')
                canvas.DrawRect(SKRect.Create(left + i * moduleWidth, 0, moduleWidth, height), paint);
        return surface.Snapshot();
    }

    /// <summary>
    /// Modules of a Code 39 symbol with start and stop character: a narrow element is one module,
    /// a wide one two, one narrow gap between characters ("1" = bar, "0" = space).
    /// </summary>
    private static string EncodeCode39(string data)
    {
        var text = "*" + (data ?? string.Empty).Replace("*", string.Empty) + "*";
        var result = new System.Text.StringBuilder();
        foreach (var c in text)
        {
            if (!Code39Patterns.TryGetValue(c, out var pattern))
                throw new ArgumentException($"EC39-1: Invalid data: '{c}'.");
            if (result.Length > 0)
                result.Append('0');
            for (var e = 0; e < 9; e++)
                result.Append(e % 2 == 0 ? '1' : '0', pattern[e] == '1' ? 2 : 1);
        }
        return result.ToString();
    }
}
