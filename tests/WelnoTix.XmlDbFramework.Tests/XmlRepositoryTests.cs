/*
 * Exercises the XML-file database with two entity types, one keyed by int and one by string,
 * reached through repositories on a context. The context finds its file through a named
 * connection. The tests insert, query, search, update, soft-delete and purge, and reopen the file
 * with a new context. They also check enum round-tripping and which view attributes the base
 * fields carry.
 */
using System.Xml.Linq;
using WelnoTix.Attributes;
using WelnoTix.XmlDbFramework;

namespace WelnoTix.XmlDbFramework.Tests;

/// <summary>
/// This collection name is what the first test finds in the saved XML.
/// </summary>
[XmlCollectionName("Articles")]
public class Article : XmlEntity<int>
{
    [FullTextIndex] public string Name { get; set; } = string.Empty;
    [FullTextIndex] public string Description { get; set; } = string.Empty;
    public decimal Price { get; set; }
}

public class Person : XmlEntity<string>
{
    [FullTextIndex] public string Email { get; set; } = string.Empty;
    public DayOfWeek ContactDay { get; set; }
}

public class ArticleRepository(XmlDbContext context) : XmlRepository<Article, int>(context);
public class PersonRepository(XmlDbContext context) : XmlRepository<Person, string>(context);

/// <summary>
/// The name must match a connection in the configuration; NewContext supplies Shop with the temp
/// file.
/// </summary>
[XmlConnectionName("Shop")]
public class ShopContext : XmlDbContext
{
    public ShopContext(XmlDbConfiguration config) : base(config)
    {
        Articles = new ArticleRepository(this);
        People = new PersonRepository(this);
    }

    public ArticleRepository Articles { get; }
    public PersonRepository People { get; }
}

public sealed class XmlRepositoryTests : IDisposable
{
    private readonly string _dir = Directory.CreateTempSubdirectory("xmldb").FullName;
    /// <summary>
    /// Each test gets its own temp folder, so the file starts absent and all contexts in a test
    /// share it.
    /// </summary>
    private string File => Path.Combine(_dir, "shop.xml");

    private ShopContext NewContext() => new(new XmlDbConfiguration
    {
        Connections = [new XmlConnection { Name = "Shop", FileName = File }]
    });

    public void Dispose() => Directory.Delete(_dir, true);

    [Fact]
    public async Task InsertQueryUpdateDeleteAndSearch_AreStoredInTheXmlFile()
    {
        var db = NewContext();
        var laptop = await db.Articles.InsertAsync(new Article { Name = "Gaming Laptop", Description = "schnell", Price = 1500m });
        var mouse = await db.Articles.InsertAsync(new Article { Name = "Maus", Description = "kabellos", Price = 20m });
        var person = await db.People.InsertAsync(new Person { Email = "max@example.com" });

        // Ids are assigned on insert: distinct ints for articles, a non-empty string for people.
        Assert.NotEqual(laptop.Id, mouse.Id);
        Assert.False(string.IsNullOrEmpty(person.Id));
        Assert.Single(await db.Articles.FindAsync(a => a.Price < 100m));
        // Every search word must occur in one entity, ignoring case: both words hit the laptop's
        // Name, but laptop and kabellos belong to different articles, so nothing matches.
        Assert.Equal(laptop.Id, Assert.Single(await db.Articles.FullTextSearchAsync("laptop GAMING")).Id);
        Assert.Empty(await db.Articles.FullTextSearchAsync("laptop kabellos"));

        mouse.Price = 25m;
        await db.Articles.UpdateAsync(mouse);
        // DeleteAsync only marks the entity deleted: the plain count drops to 1 while
        // includeDeleted still sees 2 until DeletePermanentAsync removes it.
        await db.Articles.DeleteAsync(laptop.Id);

        // A new context reads the same file back.
        var again = NewContext();
        Assert.Equal(25m, (await again.Articles.FindByIdAsync(mouse.Id))!.Price);
        Assert.Equal(1, await again.Articles.CountAsync());
        Assert.Equal(2, await again.Articles.CountAsync(includeDeleted: true));
        Assert.Equal("max@example.com", (await again.People.FindByIdAsync(person.Id))!.Email);

        Assert.True(await again.Articles.DeletePermanentAsync(laptop.Id));
        Assert.Equal(1, await again.Articles.CountAsync(includeDeleted: true));

        var xml = XDocument.Load(File).ToString();
        Assert.Contains("Articles", xml);
        Assert.Contains("kabellos", xml);
        Assert.DoesNotContain("Gaming Laptop", xml);
    }

    [Fact]
    public async Task EnumProperty_IsStoredAndReadBack()
    {
        var person = await NewContext().People.InsertAsync(new Person { Email = "eva@example.com", ContactDay = DayOfWeek.Friday });
        Assert.Equal(DayOfWeek.Friday, (await NewContext().People.FindByIdAsync(person.Id))!.ContactDay);
    }

    [Fact]
    public void BaseFields_CarryTheViewAttributes_ThatTheFormsRead()
    {
        var article = new Article();
        Assert.True(article.HasAttribute(nameof(Article.FullTextSearchData), typeof(ExcludeFromListView)));
        Assert.True(article.HasAttribute(nameof(Article.Deleted), typeof(ExcludeFromBoundPanel)));
        Assert.False(article.HasAttribute(nameof(Article.Deleted), typeof(ExcludeFromListView)));
        // An unknown property name gives false, and a type that is not an attribute throws
        // ArgumentException.
        Assert.False(article.HasAttribute("NoSuchProperty", typeof(ExcludeFromListView)));
        Assert.Throws<ArgumentException>(() => article.HasAttribute(typeof(string)));
    }
}
