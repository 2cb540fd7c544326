using System;
using System.IO;
using System.Linq;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Collects the parts of a transferred account archive until it is complete.</summary>
public sealed class TransferPartCollector
{
    private string _id = string.Empty;
    private string[] _parts = Array.Empty<string>();

    public int Count => _parts.Length;

    public int Received => _parts.Count(p => p != null);

    public bool IsComplete => _parts.Length > 0 && _parts.All(p => p != null);

    /// <summary>The assembled archive text - once all parts are in.</summary>
    public string? Text => IsComplete ? string.Concat(_parts) : null;

    /// <summary>Accepts one part (in any order); returns false for text that was no part of this archive.</summary>
    public bool Add(string? part)
    {
        if (!AccountTransfer.IsTransferPart(part))
        {
            return false;
        }
        // Split with a limit of 3 keeps any further ':' inside the part text, so only id and
        // index/count are cut off.
        var body = part!.Substring("DCACCP:".Length).Split(':', 3);
        if (body.Length != 3)
        {
            return false;
        }
        var numbers = body[1].Split('/');
        // The count is capped at 60 and the index must lie in 1..count, so a parsed index always
        // fits the array.
        if (numbers.Length != 2 || !int.TryParse(numbers[0], out var index)
            || !int.TryParse(numbers[1], out var count) || count < 1 || count > 60
            || index < 1 || index > count)
        {
            return false;
        }
        // A part from another archive, or with a different count, discards every part collected so
        // far and starts over.
        if (body[0] != _id || count != _parts.Length)
        {
            _id = body[0];
            _parts = new string[count];
        }
        // A part already present is kept as first received; a second scan of it changes nothing
        // and reports false.
        if (_parts[index - 1] != null)
        {
            return false;   // doppelt eingescannt - nichts geändert
        }
        _parts[index - 1] = body[2];
        return true;
    }
}

/// <summary>
/// Derives from IOException so callers catching I/O failures also catch a wrong code.
/// </summary>
public sealed class WrongTransferCodeException : IOException
{
    public WrongTransferCodeException()
        : base(L.T("Der Code stimmt nicht. Bitte den sechsstelligen Code neben dem QR-Code eingeben.")) { }
}
