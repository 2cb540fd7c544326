/*
 * Stores per-user mail snippets in the "Snippets" collection, with ids set by the caller. Each
 * snippet has an owner name, a display name, HTML text and a Questions string.
 */
using WelnoTix.Attributes;
using WelnoTix.MongoDbFramework;

namespace WelnoTix.MailClient;

/// <summary>
/// E-Mail-Textbausteine pro Benutzer (UserMailSnippets).
/// </summary>
[ManualID]
public class UserMailSnippet : MongoEntity<string>
{
    public string UserName
    {
        get; set;
    } = string.Empty;

    public string Name
    {
        get; set;
    } = string.Empty;

    [ExcludeFromListView]
    [ExcludeFromBoundPanel]
    public string Html
    {
        get; set;
    } = string.Empty;

    /// <summary>
    /// Like Html, Questions carries both exclusion attributes. The snippet name stays the only
    /// non-owner field without them.
    /// </summary>
    [ExcludeFromListView]
    [ExcludeFromBoundPanel]
    public string Questions
    {
        get; set;
    } = string.Empty;
}

[MongoCollectionName("Snippets")]
public class UserMailSnippets(MongoDbContext context) : MongoRepository<UserMailSnippet, string>(context)
{ }
