/*
 * Shows the repository API working on an XML store. Two entity types mark their text properties
 * with FullTextIndex, and two repositories add query helpers that pass lambdas to the inherited
 * FindAsync. ApplicationDbContext builds both repositories over itself. Main builds a
 * configuration and creates the context, then runs a fixed sequence on users: insert, lookup,
 * queries, update, full-text search and delete. It then inserts and queries one product. Every
 * step is awaited before the next starts, so each query sees the effects of the calls made before
 * it.
 */
using WelnoTix.XmlDbFramework;
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace ExampleApp;

// Beispiel-Entity mit XML-Attributen (immer noch optional)
[XmlRoot("User")]
[XmlCollectionName("Users")]
public class User : XmlEntity<string>
{
    [FullTextIndex]
    [XmlElement("FirstName")]
    public string FirstName { get; set; }

    [FullTextIndex]
    [XmlElement("LastName")]
    public string LastName { get; set; }

    [FullTextIndex]
    [XmlElement("Email")]
    public string Email { get; set; }

    [XmlElement("Age")]
    public int Age { get; set; }

    [XmlElement("IsActive")]
    public bool IsActive { get; set; }

    /// <summary>
    /// Calls the base hook before printing, so whatever the base class does on insert happens
    /// first; the update override below keeps the same order.
    /// </summary>
    public override void OnInsert()
    {
        base.OnInsert();
        Console.WriteLine($"User {FirstName} {LastName} wird eingefügt.");
    }

    public override void OnUpdate()
    {
        base.OnUpdate();
        Console.WriteLine($"User {FirstName} {LastName} wird aktualisiert.");
    }
}

// Zweite Entity
[XmlRoot("Product")]
[XmlCollectionName("Products")]
public class Product : XmlEntity<int>
{
    [FullTextIndex]
    [XmlElement("Name")]
    public string Name { get; set; }

    [FullTextIndex]
    [XmlElement("Description")]
    public string Description { get; set; }

    [XmlElement("Price")]
    public decimal Price { get; set; }

    [XmlElement("Stock")]
    public int Stock { get; set; }

    [XmlElement("Category")]
    public string Category { get; set; }
}

// Repositories
public class UserRepository : XmlRepository<User, string>
{
    public UserRepository(XmlDbContext context) : base(context) { }

    public async Task<List<User>> FindActiveUsersAsync()
    {
        // Both conditions must hold; of the three users inserted in Main, Max and Anna are active
        // and Peter is not.
        return await FindAsync(u => u.IsActive && !u.Deleted);
    }

    public async Task<List<User>> FindByAgeRangeAsync(int minAge, int maxAge)
    {
        // Both bounds are inclusive: with 25 and 35, users aged 25, 30 and 35 all match, while 24
        // or 36 would not.
        return await FindAsync(u => u.Age >= minAge && u.Age <= maxAge && !u.Deleted);
    }
}

public class ProductRepository : XmlRepository<Product, int>
{
    public ProductRepository(XmlDbContext context) : base(context) { }

    public async Task<List<Product>> FindByCategoryAsync(string category)
    {
        // The == comparison is ordinal and case-sensitive, so "electronics" would not match a
        // product stored as "Electronics".
        return await FindAsync(p => p.Category == category && !p.Deleted);
    }

    public async Task<List<Product>> FindInStockAsync()
    {
        // Zero or negative stock counts as not in stock.
        return await FindAsync(p => p.Stock > 0 && !p.Deleted);
    }
}

// DbContext mit zwei Repositories
[XmlConnectionName("MainDb")]
public class ApplicationDbContext : XmlDbContext
{
    /// <summary>
    /// The base constructor, given config, runs before this body; each repository is then handed
    /// this context.
    /// </summary>
    public ApplicationDbContext(XmlDbConfiguration config) : base(config)
    {
        Users = new UserRepository(this);
        Products = new ProductRepository(this);
    }

    public UserRepository Users { get; set; }
    public ProductRepository Products { get; set; }
}

// Programm
public class Program
{
    public static async Task Main(string[] args)
    {
        var config = new XmlDbConfiguration
        {
            Connections = new List<XmlConnection>
            {
                new XmlConnection
                {
                    // This Name matches the XmlConnectionName on ApplicationDbContext; SecondDb is
                    // configured, but no context in this file names it.
                    Name = "MainDb",
                    FileName = "application_data.xml"
                },
                new XmlConnection
                {
                    Name = "SecondDb",
                    FileName = @"C:\Data\other_data.xml"
                }
            }
        };

        var dbContext = new ApplicationDbContext(config);

        // User-Operationen
        var newUser = new User
        {
            FirstName = "Max",
            LastName = "Mustermann",
            Email = "max@example.com",
            Age = 30,
            IsActive = true
        };

        await dbContext.Users.InsertAsync(newUser);
        // Id is printed only after the awaited insert, so it shows whatever value the insert left
        // in it.
        Console.WriteLine("User eingefügt mit ID: " + newUser.Id);

        var users = new List<User>
        {
            new User { FirstName = "Anna", LastName = "Schmidt", Email = "anna@example.com", Age = 25, IsActive = true },
            new User { FirstName = "Peter", LastName = "Müller", Email = "peter@example.com", Age = 35, IsActive = false }
        };
        await dbContext.Users.InsertManyAsync(users);

        var foundUser = await dbContext.Users.FindByIdAsync(newUser.Id);
        Console.WriteLine("User gefunden: " + foundUser.FirstName + " " + foundUser.LastName);

        var activeUsers = await dbContext.Users.FindActiveUsersAsync();
        Console.WriteLine($"Anzahl aktiver Users: {activeUsers.Count}");

        // With the three users inserted above, ages 30, 25 and 35 all fall inside the inclusive
        // range.
        var usersInAgeRange = await dbContext.Users.FindByAgeRangeAsync(25, 35);
        Console.WriteLine($"Users zwischen 25 und 35: {usersInAgeRange.Count}");

        // The new age stays on the in-memory object until the following UpdateAsync is awaited.
        foundUser.Age = 31;
        await dbContext.Users.UpdateAsync(foundUser);

        var searchResults = await dbContext.Users.FullTextSearchAsync("Max Mustermann");
        Console.WriteLine($"Volltext-Suche Ergebnisse: {searchResults.Count}");

        // Deleting only after the search means every earlier query in this method still sees this
        // user.
        await dbContext.Users.DeleteAsync(newUser.Id);

        // Product-Operationen
        var product = new Product
        {
            Name = "Laptop",
            Description = "High-End Gaming Laptop",
            Price = 1599.99m,
            Stock = 10,
            Category = "Electronics"
        };

        await dbContext.Products.InsertAsync(product);
        Console.WriteLine($"Produkt eingefügt mit ID: {product.Id}");

        var electronics = await dbContext.Products.FindByCategoryAsync("Electronics");
        Console.WriteLine($"Elektronik-Produkte: {electronics.Count}");

        var inStock = await dbContext.Products.FindInStockAsync();
        Console.WriteLine($"Produkte auf Lager: {inStock.Count}");

        var totalProducts = await dbContext.Products.CountAsync(false);
        Console.WriteLine($"Gesamt Produkte: {totalProducts}");

        var allProducts = await dbContext.Products.FindAllAsync(false);
        foreach (var p in allProducts)
        {
            // The :C format prints Price as currency in the current culture, so the symbol and
            // separators depend on the machine.
            Console.WriteLine($"- {p.Name}: {p.Price:C}");
        }

        Console.WriteLine("\nDrücken Sie eine Taste zum Beenden...");
        // Blocks until a key is pressed, so the console window stays open.
        Console.ReadKey();
    }
}
