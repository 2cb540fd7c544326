using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace WelnoTix.MailClient;

partial class ImagePropertiesDialog
{
    private IContainer? components;
    private Label lblLink = null!;
    private TextBox txtLink = null!;
    private Label lblLinkHint = null!;
    private Label lblAlt = null!;
    private TextBox txtAlt = null!;
    private Label lblWidth = null!;
    private NumericUpDown numWidth = null!;
    private Label lblPixel = null!;
    private Button btnOriginal = null!;
    private Button btnOk = null!;
    private Button btnCancel = null!;
    private ToolTip toolTip = null!;

    protected override void Dispose(bool disposing)
    {
        if (disposing && components != null)
            components.Dispose();
        base.Dispose(disposing);
    }

    private void InitializeComponent()
    {
        components = new Container();
        toolTip = new ToolTip(components);
        lblLink = new Label();
        txtLink = new TextBox();
        lblLinkHint = new Label();
        lblAlt = new Label();
        txtAlt = new TextBox();
        lblWidth = new Label();
        numWidth = new NumericUpDown();
        lblPixel = new Label();
        btnOriginal = new Button();
        btnOk = new Button();
        btnCancel = new Button();
        ((ISupportInitialize)numWidth).BeginInit();
        SuspendLayout();
        //
        // lblLink
        //
        lblLink.AutoSize = true;
        lblLink.Location = new Point(12, 15);
        lblLink.Name = "lblLink";
        lblLink.Size = new Size(32, 15);
        lblLink.TabIndex = 0;
        lblLink.Text = "&Link:";
        //
        // txtLink
        //
        txtLink.Location = new Point(110, 12);
        txtLink.Name = "txtLink";
        toolTip.SetToolTip(txtLink, "Adresse, die ein Klick auf das Bild öffnet – leer lassen für keinen Link");
        txtLink.PlaceholderText = "https://www.example.com";
        txtLink.Size = new Size(338, 23);
        txtLink.TabIndex = 1;
        //
        // lblLinkHint
        //
        lblLinkHint.ForeColor = Color.FromArgb(104, 112, 114);
        lblLinkHint.Location = new Point(110, 38);
        lblLinkHint.Name = "lblLinkHint";
        lblLinkHint.Size = new Size(338, 18);
        lblLinkHint.TabIndex = 2;
        lblLinkHint.Text = "Adresse, die ein Klick auf das Bild öffnet; leer = kein Link.";
        //
        // lblAlt
        //
        lblAlt.AutoSize = true;
        lblAlt.Location = new Point(12, 65);
        lblAlt.Name = "lblAlt";
        lblAlt.Size = new Size(84, 15);
        lblAlt.TabIndex = 3;
        lblAlt.Text = "&Alternativtext:";
        //
        // txtAlt
        //
        txtAlt.Location = new Point(110, 62);
        txtAlt.Name = "txtAlt";
        toolTip.SetToolTip(txtAlt, "Text, der angezeigt wird, wenn das Bild nicht geladen wird");
        txtAlt.PlaceholderText = "wird angezeigt, wenn das Bild nicht geladen wird";
        txtAlt.Size = new Size(338, 23);
        txtAlt.TabIndex = 4;
        //
        // lblWidth
        //
        lblWidth.AutoSize = true;
        lblWidth.Location = new Point(12, 96);
        lblWidth.Name = "lblWidth";
        lblWidth.Size = new Size(42, 15);
        lblWidth.TabIndex = 5;
        lblWidth.Text = "&Breite:";
        //
        // numWidth
        //
        numWidth.Location = new Point(110, 93);
        numWidth.Maximum = new decimal(new int[] { 2000, 0, 0, 0 });
        numWidth.Minimum = new decimal(new int[] { 16, 0, 0, 0 });
        numWidth.Name = "numWidth";
        toolTip.SetToolTip(numWidth, "Anzeigebreite des Bildes in Pixel, die Höhe passt sich an");
        numWidth.Size = new Size(80, 23);
        numWidth.TabIndex = 6;
        numWidth.Value = new decimal(new int[] { 16, 0, 0, 0 });
        //
        // lblPixel
        //
        lblPixel.AutoSize = true;
        lblPixel.Location = new Point(196, 96);
        lblPixel.Name = "lblPixel";
        lblPixel.Size = new Size(32, 15);
        lblPixel.TabIndex = 7;
        lblPixel.Text = "Pixel";
        //
        // btnOriginal
        //
        btnOriginal.Location = new Point(258, 92);
        btnOriginal.Name = "btnOriginal";
        toolTip.SetToolTip(btnOriginal, "Bild wieder in der Originalgröße anzeigen");
        btnOriginal.Size = new Size(190, 25);
        btnOriginal.TabIndex = 8;
        btnOriginal.Text = "&Originalgröße";
        btnOriginal.UseVisualStyleBackColor = true;
        btnOriginal.Click += new EventHandler(btnOriginal_Click);
        //
        // btnOk
        //
        btnOk.DialogResult = DialogResult.OK;
        btnOk.Location = new Point(270, 134);
        btnOk.Name = "btnOk";
        toolTip.SetToolTip(btnOk, "Angaben übernehmen");
        btnOk.Size = new Size(86, 27);
        btnOk.TabIndex = 9;
        btnOk.Text = "OK";
        btnOk.UseVisualStyleBackColor = true;
        //
        // btnCancel
        //
        btnCancel.DialogResult = DialogResult.Cancel;
        btnCancel.Location = new Point(362, 134);
        btnCancel.Name = "btnCancel";
        toolTip.SetToolTip(btnCancel, "Schließen, ohne etwas zu ändern");
        btnCancel.Size = new Size(86, 27);
        btnCancel.TabIndex = 10;
        btnCancel.Text = "Abbrechen";
        btnCancel.UseVisualStyleBackColor = true;
        //
        // ImagePropertiesDialog
        //
        AcceptButton = btnOk;
        AutoScaleDimensions = new SizeF(7F, 15F);
        AutoScaleMode = AutoScaleMode.Font;
        CancelButton = btnCancel;
        ClientSize = new Size(460, 174);
        Controls.Add(lblLink);
        Controls.Add(txtLink);
        Controls.Add(lblLinkHint);
        Controls.Add(lblAlt);
        Controls.Add(txtAlt);
        Controls.Add(lblWidth);
        Controls.Add(numWidth);
        Controls.Add(lblPixel);
        Controls.Add(btnOriginal);
        Controls.Add(btnOk);
        Controls.Add(btnCancel);
        FormBorderStyle = FormBorderStyle.FixedDialog;
        MaximizeBox = false;
        MinimizeBox = false;
        Name = "ImagePropertiesDialog";
        ShowInTaskbar = false;
        StartPosition = FormStartPosition.CenterParent;
        Text = "Bildeigenschaften";
        Shown += new EventHandler(ImagePropertiesDialog_Shown);
        ((ISupportInitialize)numWidth).EndInit();
        ResumeLayout(false);
        PerformLayout();
    }
}
