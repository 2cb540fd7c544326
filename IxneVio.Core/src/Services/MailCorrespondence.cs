namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Describes another party involved in the conversation/thread (address, display name, topic key and latest subject).
/// </summary>
/// <param name="Address">Email address of the correspondence partner.</param>
/// <param name="Name">Display name (or fallback) for the partner.</param>
/// <param name="Topic">Thread topic identifier used to group conversations.</param>
/// <param name="Subject">Latest subject observed for the thread.</param>
/// <param name="ConversationKey">Unique key for the conversation this partner belongs to.</param>
public sealed record MailCorrespondence(
    string Address,
    string Name,
    string Topic,
    string Subject,
    string ConversationKey);
