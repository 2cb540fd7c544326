using System;
using System.Drawing;
using System.Windows.Forms;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Imaging;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization.WinForms;

namespace WelnoTix.MailClient.IxneVio.UI
{
    /// <summary>
    /// Diagramm einfügen: Typ, Titel und Daten eintragen – die Vorschau zeigt sofort das Diagramm.
    /// Die Daten sind einfacher Text (Semikolon oder Tab als Spaltentrenner), sodass sie auch direkt aus
    /// Excel eingefügt werden können.
    /// </summary>
    public partial class ChartDialog : Form
    {
        /// <summary>
        /// Starts empty so OK cannot insert stale data; UpdatePreview replaces it on every input
        /// change, and btnOK_Click always uses the latest render.
        /// </summary>
        private byte[] _png = [];
        private ChartSpec _spec = new();

        /// <summary>HTML-Fragment mit dem fertigen Bild, wenn die Eingabe per OK bestätigt wurde.</summary>
        public string Html { get; private set; } = "";

        public ChartDialog()
        {
            InitializeComponent();
            Localizer.Apply(this);
        }

        private void ChartDialog_Load(object sender, EventArgs e)
        {
            Icon = IxneVioAppContext.WindowIcon;
            // Skipped in the designer so the item list and sample data are only filled at run
            // time.
            if (DesignMode) return;

            cmbKind.Items.AddRange(ComposeObjects.ChartKindNames());
            // Setting the index raises SelectedIndexChanged, so the preview is already drawn once
            // here; the call after the sample text draws it with the sample data.
            cmbKind.SelectedIndex = 0;
            txtData.Text = ComposeObjects.ChartSample();
            UpdatePreview();
        }

        private void input_Changed(object? sender, EventArgs e) => UpdatePreview();

        /// <summary>Liest die Eingabe und zeichnet die Vorschau; ohne Reihen oder Kategorien bleibt die OK-Schaltfläche gesperrt.</summary>
        private void UpdatePreview()
        {
            // While the list is empty, SelectedIndex is -1, which would cast to an invalid
            // ChartKind.
            if (cmbKind.SelectedIndex < 0) return;    // Noch keine Diagrammtypen geladen.

            var spec = new ChartSpec
            {
                Kind = (ChartKind)cmbKind.SelectedIndex,
                Title = txtTitle.Text.Trim(),
                ShowValues = chkValues.Checked,
                ShowLegend = chkLegend.Checked,
            };

            ChartData.Parse(txtData.Text, spec, L.T("Reihe"));
            _spec = spec;
            _png = ChartRenderer.Render(spec);

            // The old image is disposed only after the new one is assigned, so the PictureBox
            // never holds a disposed bitmap.
            var old = picPreview.Image;
            using (var stream = new System.IO.MemoryStream(_png))
            using (var loaded = Image.FromStream(stream))
                picPreview.Image = new Bitmap(loaded);   // Kopie, damit das Bild nicht mehr vom Stream abhängt
            old?.Dispose();

            // With no series or categories, OK stays disabled and an empty chart cannot be
            // inserted.
            btnOK.Enabled = spec.Series.Count > 0 && spec.Categories.Count > 0;
        }

        private void btnOK_Click(object? sender, EventArgs e)
        {
            Html = ComposeObjects.ImageHtml(_png, _spec.Width, _spec.Title.Length > 0 ? _spec.Title : L.T("Diagramm"));
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
