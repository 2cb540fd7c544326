/*
 * Shows a contact's master data as a scannable QR code. ShowFor is the only entry point: it turns
 * away contact groups, encodes the vCard text from VCardConverter.ExportMasterData as a PNG and
 * fills in the name label and picture. Only then does it open the dialog modally. The Save button
 * writes the PNG bytes that ShowFor stored, not the displayed bitmap.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>
    /// Kontakt als QR-Code: Die Kontaktdaten aus
    /// <see cref="VCardConverter.ExportMasterData"/> werden codiert; damit lässt sich der Kontakt mit der
    /// Kamera eines Handys in das dortige Adressbuch übernehmen.
    /// </summary>
    public partial class ContactQrDialog : Form
    {
        /// <summary>
        /// Holds the exact encoded PNG so saving reproduces it byte for byte; it stays empty until
        /// ShowFor fills it.
        /// </summary>
        private byte[] _png = [];
        /// <summary>
        /// Base name offered in the save dialog; ShowFor replaces it with a file-system-safe form
        /// of the contact's FileAs.
        /// </summary>
        private string _fileName = "Kontakt";

        public ContactQrDialog()
        {
            InitializeComponent();
            Localizer.Apply(this);
            Icon = IxneVioAppContext.WindowIcon;
        }

        public static void ShowFor(IWin32Window? owner, ContactItem contact)
        {
            if (contact.IsGroup)
            {
                MessageBox.Show(owner, L.T("Für Kontaktgruppen gibt es keinen QR-Code."),
                    L.T("Kontakt als QR-Code"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            byte[] png;
            try
            {
                using var generator = new QRCoder.QRCodeGenerator();
                // ECC level M gives medium error correction, which leaves more room for contact
                // data than the higher levels.
                using var data = generator.CreateQrCode(VCardConverter.ExportMasterData(contact), QRCoder.QRCodeGenerator.ECCLevel.M);
                // GetGraphic(8) draws each QR module as 8 pixels square.
                png = new QRCoder.PngByteQRCode(data).GetGraphic(8);
            }
            catch (Exception ex) when (ex is QRCoder.Exceptions.DataTooLongException || ex is ArgumentException)
            {
                MessageBox.Show(owner, L.T("Die Angaben dieses Kontakts sind für einen QR-Code zu umfangreich."),
                    L.T("Kontakt als QR-Code"), MessageBoxButtons.OK, MessageBoxIcon.Information);
                return;
            }

            using var dlg = new ContactQrDialog();
            dlg._png = png;
            dlg._fileName = ContactCommands.SafeFileName(contact.FileAs);
            dlg.lblName.Text = contact.FileAs;
            // The Bitmap copy detaches the shown image from the stream, which is disposed right
            // after.
            using (var stream = new System.IO.MemoryStream(png))
            using (var loaded = Image.FromStream(stream))
                dlg.picQr.Image = new Bitmap(loaded);
            dlg.ShowDialog(owner);
        }

        private void btnSave_Click(object sender, EventArgs e)
        {
            using var dlg = new SaveFileDialog
            {
                Title = L.T("QR-Code speichern"),
                Filter = L.T("PNG-Bild (*.png)|*.png"),
                FileName = _fileName + ".png",
                OverwritePrompt = true,
            };
            if (dlg.ShowDialog(this) != DialogResult.OK) return;
            // A failed write is reported through Program.ShowError and the dialog stays open.
            try { System.IO.File.WriteAllBytes(dlg.FileName, _png); }
            catch (Exception ex) { Program.ShowError(L.T("QR-Code speichern"), ex); }
        }
    }
}
