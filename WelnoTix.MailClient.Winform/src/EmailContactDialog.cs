/*
 * Lets the user enter or edit an e-mail address and an optional display name. The parameterless
 * constructor starts with a blank contact, and the other loads an existing one. OK validates the
 * address, writes the trimmed values into Contact and closes with DialogResult.OK, while Cancel
 * leaves Contact untouched.
 */
using WelnoTix.Localization;
using WelnoTix.Localization.WinForms;
using System;
using System.Windows.Forms;

namespace WelnoTix.MailClient
{
  public partial class EmailContactDialog : Form
  {
    #region Declarations

    public EmailContact Contact { get; private set; }

    #endregion

    #region Constructors

    public EmailContactDialog()
    {
      InitializeComponent();
      Localizer.Apply(this);
      Contact = new EmailContact();

      btnOk.Click += BtnOk_Click;
      btnCancel.Click += BtnCancel_Click;
    }

    /// <summary>
    /// Edit mode throws on null. From here on, Contact is the object the caller passed in, so a
    /// successful OK changes that object in place.
    /// </summary>
    public EmailContactDialog(EmailContact contact)
      : this()
    {
      if (contact == null) throw new ArgumentNullException(nameof(contact));

      Contact = contact;
      txtEmail.Text = contact.Email;
      txtName.Text = contact.Name;
      Text = L.T("E-Mail Kontakt bearbeiten");
    }

    #endregion

    #region Event handlers

    private void BtnOk_Click(object sender, EventArgs e)
    {
      //Validate email
      if (string.IsNullOrWhiteSpace(txtEmail.Text))
      {
        MessageBox.Show(L.T("Bitte geben Sie eine E-Mail-Adresse ein."), 
          L.T("Validierungsfehler"), 
          MessageBoxButtons.OK, 
          MessageBoxIcon.Warning);
        txtEmail.Focus();
        return;
      }

      //Simple email validation
      if (!IsValidEmail(txtEmail.Text.Trim()))
      {
        MessageBox.Show(L.T("Bitte geben Sie eine gültige E-Mail-Adresse ein."), 
          L.T("Validierungsfehler"), 
          MessageBoxButtons.OK, 
          MessageBoxIcon.Warning);
        txtEmail.Focus();
        return;
      }

      Contact.Email = txtEmail.Text.Trim();
      // A blank or whitespace-only name is stored as null, not as an empty string.
      Contact.Name = string.IsNullOrWhiteSpace(txtName.Text) ? 
        null : 
        txtName.Text.Trim();

      DialogResult = DialogResult.OK;
      Close();
    }

    private void BtnCancel_Click(object sender, EventArgs e)
    {
      DialogResult = DialogResult.Cancel;
      Close();
    }

    #endregion

    #region Private methods

    private bool IsValidEmail(string email)
    {
      try
      {
        var addr = new System.Net.Mail.MailAddress(email);
        // The parsed address must equal the input exactly. Input with a display name before an
        // angle-bracketed address parses, but Address holds only the bracketed part, so it is
        // rejected. Unparseable input throws and yields false.
        return addr.Address == email;
      }
      catch
      {
        return false;
      }
    }

    #endregion
  }
}
