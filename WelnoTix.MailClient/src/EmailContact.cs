using System.ComponentModel.DataAnnotations;

namespace WelnoTix.MailClient;

/// <summary>
/// Repräsentiert einen E-Mail-Empfänger mit E-Mail-Adresse und optionalem Anzeigenamen
/// </summary>
public class EmailContact
{
    /// <summary>
    /// E-Mail-Adresse des Empfängers
    /// </summary>
    [Required]
    [EmailAddress]
    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// Optionaler Anzeigename des Empfängers
    /// </summary>
    public string? Name { get; set; }

    /// <summary>
    /// Erstellt eine neue Empfängerinstanz
    /// </summary>
    public EmailContact() { }

    /// <summary>
    /// Erstellt eine Empfängerinstanz mit E-Mail und optionalem Namen
    /// </summary>
    public EmailContact(string email, string? name = null)
    {
        // The address is stored as given; the validation attributes apply only when a validator
        // runs.
        Email = email;
        Name = name;
    }
}
