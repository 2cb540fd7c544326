/*
 * Shows a contact's master data as a QR code image and lets the user save it as a PNG. ShowFor is
 * the entry point: it refuses groups, generates the PNG bytes, shows an info dialog when the data
 * does not fit, and otherwise opens the window modally with those bytes. The private constructor
 * displays the bytes and wires up the buttons. Saving writes the same byte array that is shown.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using QRCoder;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ContactQrWindow : Window
{
    /// <summary>
    /// These defaults apply to the parameterless constructor, which leaves the image bytes empty
    /// and the file name as "Kontakt".
    /// </summary>
    private readonly byte[] _png = Array.Empty<byte>();
    private readonly string _fileName = "Kontakt";

    /// <summary>
    /// Zeigt den QR-Code mit der Master-Data eines Kontakts. Der Code codiert die
    /// Master-Data unverändert, damit jedes Empfangsgerät den Kontakt übernehmen
    /// kann. Für Gruppen wird kein Code erzeugt.
    /// </summary>
    public static async Task ShowFor(Window owner, ContactItem contact)
    {
        if (contact.IsGroup)
        {
            await Dialogs.InfoAsync(owner, L.T("Kontakt als QR-Code"),
                L.T("Für Kontaktgruppen gibt es keinen QR-Code."));
            return;
        }
        byte[] png;
        try
        {
            using var generator = new QRCodeGenerator();
            // Uses error correction level M; a DataTooLongException or ArgumentException from this
            // block leads to the "too large" dialog below.
            using var data = generator.CreateQrCode(
                VCardConverter.ExportMasterData(contact), QRCodeGenerator.ECCLevel.M);
            // Renders 8 pixels per module, with the quiet zone drawn.
            png = new PngByteQRCode(data).GetGraphic(8, true);
        }
        catch (Exception ex) when (ex is QRCoder.Exceptions.DataTooLongException
                                      or ArgumentException)
        {
            await Dialogs.InfoAsync(owner, L.T("Kontakt als QR-Code"),
                L.T("Die Angaben dieses Kontakts sind für einen QR-Code zu umfangreich."));
            return;
        }
        await new ContactQrWindow(contact, png).ShowDialog(owner);
    }

    public ContactQrWindow() { InitializeComponent(); }

    private ContactQrWindow(ContactItem contact, byte[] png) : this()
    {
        _png = png;
        // This value becomes the suggested file name when saving.
        _fileName = ContactCommands.SafeFileName(contact.FileAs);
        UiText.Apply(this);
        NameText.Text = contact.FileAs;
        QrImage.Source = new Avalonia.Media.Imaging.Bitmap(new MemoryStream(_png));
        CloseButton.Click += (_, _) => Close();
        SaveButton.Click += async (_, _) => await SaveAsync();
        // Disposes the displayed bitmap when the window closes.
        Closed += (_, _) => (QrImage.Source as IDisposable)?.Dispose();
    }

    private async Task SaveAsync()
    {
        var file = await StorageProvider.SaveFilePickerAsync(new Avalonia.Platform.Storage.FilePickerSaveOptions
        {
            Title = L.T("QR-Code speichern"),
            SuggestedFileName = _fileName + ".png",
            DefaultExtension = "png",
            ShowOverwritePrompt = true,
            FileTypeChoices = new[]
            {
                new Avalonia.Platform.Storage.FilePickerFileType(L.T("PNG-Bild (*.png)"))
                {
                    Patterns = new[] { "*.png" }
                }
            }
        });
        // A null file means the user cancelled the picker.
        if (file == null) return;
        try
        {
            await using var stream = await file.OpenWriteAsync();
            // Truncation makes sure that overwriting a larger existing file leaves no old trailing
            // bytes.
            stream.SetLength(0);
            await stream.WriteAsync(_png, 0, _png.Length);
        }
        catch (Exception ex)
        {
            // Write errors are shown in an error dialog instead of escaping the async click
            // handler.
            await Dialogs.ErrorAsync(this, L.T("QR-Code speichern"), ex);
        }
    }
}
