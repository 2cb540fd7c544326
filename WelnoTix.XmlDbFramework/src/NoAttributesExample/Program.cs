/*
 * Runs the same repository pattern with entities that carry no XML serialization attributes, only
 * FullTextIndex, using three repositories in one context. Main must insert users and products
 * before it builds orders, because the orders copy their Ids. Afterwards it queries, searches and
 * totals the stored data and prints statistics. An Order keeps its line items as a list of plain
 * OrderItem objects, not as a separate entity. The closing XML layout is printed from hard-coded
 * strings and is not read from simple_app.xml, so it does not change when the entities change.
 */
using WelnoTix.XmlDbFramework;
using System.Linq.Expressions;

namespace NoAttributesExample;

// ✅ KEINE XML-ATTRIBUTE! Alles wird automatisch übernommen

// Einfache Entity ohne Attribute
public class User : XmlEntity<string>
{
    // ✅ Volltext-Suche mit Original [FullTextIndex] Attribut bleibt möglich
    [FullTextIndex]
    public string FirstName { get; set; } = string.Empty;

    /// <summary>
    /// Like the other string properties here, this is initialized to string.Empty, so a new User
    /// never starts with null text.
    /// </summary>
    [FullTextIndex]
    public string LastName { get; set; } = string.Empty;

    [FullTextIndex]
    public string Email { get; set; } = string.Empty;

    /// <summary>
    /// Age and IsActive are not marked FullTextIndex, unlike the three string properties above.
    /// </summary>
    public int Age { get; set; }

    public bool IsActive { get; set; }
}

/// <summary>
/// Products use an int key, while users and orders use string keys.
/// </summary>
public class Product : XmlEntity<int>
{
    [FullTextIndex]
    public string Name { get; set; } = string.Empty;

    [FullTextIndex]
    public string Description { get; set; } = string.Empty;

    public decimal Price { get; set; }

    public int Stock { get; set; }

    public string Category { get; set; } = string.Empty;
}

public class Order : XmlEntity<string>
{
    public string OrderNumber { get; set; } = string.Empty;

    public string CustomerId { get; set; } = string.Empty;

    /// <summary>
    /// DateTime.Now gives local time at construction; both orders in Main override it, the second
    /// with a date one day earlier.
    /// </summary>
    public DateTime OrderDate { get; set; } = DateTime.Now;

    /// <summary>
    /// TotalAmount is stored as given and is never computed from Items, so whoever fills Items must
    /// keep it in step by hand.
    /// </summary>
    public decimal TotalAmount { get; set; }

    /// <summary>
    /// Starts as an empty list, so loops over Items, such as the one in Main, never meet null on a
    /// new Order.
    /// </summary>
    public List<OrderItem> Items { get; set; } = new();
}

/// <summary>
/// OrderItem has no base class and no repository in AppDbContext; it only appears inside
/// Order.Items. ProductId copies a Product's int key, and no code enforces that link.
/// </summary>
public class OrderItem
{
    public int ProductId { get; set; }

    public string ProductName { get; set; } = string.Empty;

    public int Quantity { get; set; }

    public decimal UnitPrice { get; set; }
}

// Repositories - OHNE XML-Attribute!
public class UserRepository : XmlRepository<User, string>
{
    public UserRepository(XmlDbContext context) : base(context) { }

    public async Task<User?> FindByEmailAsync(string email)
    {
        return await FindOneAsync(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
    }

    public async Task<List<User>> FindActiveUsersAsync()
    {
        return await FindAsync(u => u.IsActive && !u.Deleted);
    }
}

public class ProductRepository : XmlRepository<Product, int>
{
    public ProductRepository(XmlDbContext context) : base(context) { }

    public async Task<List<Product>> FindInStockAsync()
    {
        return await FindAsync(p => p.Stock > 0 && !p.Deleted);
    }

    public async Task<List<Product>> FindByCategoryAsync(string category)
    {
        // The == comparison is ordinal and case-sensitive, unlike the email lookup above.
        return await FindAsync(p => p.Category == category && !p.Deleted);
    }
}

public class OrderRepository : XmlRepository<Order, string>
{
    public OrderRepository(XmlDbContext context) : base(context) { }

    public async Task<List<Order>> FindByCustomerIdAsync(string customerId)
    {
        // CustomerId holds a User's string Id, and == compares it exactly, case included.
        return await FindAsync(o => o.CustomerId == customerId && !o.Deleted);
    }

    public async Task<decimal> GetTotalSalesAsync()
    {
        // Loads the orders and sums their TotalAmount in memory; Sum over an empty list gives 0.
        // With only this run's two orders, the result is 1629.98 + 479.98 = 2109.96.
        var orders = await FindAllAsync(false);
        return orders.Sum(o => o.TotalAmount);
    }
}

// DbContext
[XmlConnectionName("MainDb")]
public class AppDbContext : XmlDbContext
{
    /// <summary>
    /// The base constructor runs first; after that, each repository is built over this context.
    /// </summary>
    public AppDbContext(XmlDbConfiguration config) : base(config)
    {
        Users = new UserRepository(this);
        Products = new ProductRepository(this);
        Orders = new OrderRepository(this);
    }

    public UserRepository Users { get; set; }
    public ProductRepository Products { get; set; }
    public OrderRepository Orders { get; set; }
}

public class Program
{
    public static async Task Main(string[] args)
    {
        Console.WriteLine("=== XmlDbFramework - OHNE XML-Attribute! ===\n");
        Console.WriteLine("✅ Keine [XmlRoot] Attribute nötig");
        Console.WriteLine("✅ Keine [XmlElement] Attribute nötig");
        Console.WriteLine("✅ Keine [XmlCollectionName] Attribute nötig");
        Console.WriteLine("✅ Namen werden automatisch übernommen!\n");

        var config = new XmlDbConfiguration
        {
            Connections = new List<XmlConnection>
            {
                new XmlConnection
                {
                    // The only connection, and its name matches the XmlConnectionName on
                    // AppDbContext.
                    Name = "MainDb",
                    FileName = "simple_app.xml"
                }
            }
        };

        var context = new AppDbContext(config);

        // === User-Operationen ===
        Console.WriteLine("--- Users erstellen ---");

        var users = new List<User>
        {
            new User { FirstName = "Max", LastName = "Mustermann", Email = "max@example.com", Age = 30, IsActive = true },
            new User { FirstName = "Anna", LastName = "Schmidt", Email = "anna@example.com", Age = 25, IsActive = true },
            new User { FirstName = "Peter", LastName = "Müller", Email = "peter@example.com", Age = 35, IsActive = false }
        };

        // This insert must finish before the orders are built, because the orders read users[0].Id
        // and users[1].Id.
        await context.Users.InsertManyAsync(users);
        Console.WriteLine($"✅ {users.Count} Users erstellt");

        // === Product-Operationen ===
        Console.WriteLine("\n--- Products erstellen ---");

        var products = new List<Product>
        {
            new Product { Name = "Laptop", Description = "Gaming Laptop", Price = 1599.99m, Stock = 5, Category = "Electronics" },
            new Product { Name = "Mouse", Description = "Wireless Mouse", Price = 29.99m, Stock = 50, Category = "Electronics" },
            new Product { Name = "Keyboard", Description = "Mechanical Keyboard", Price = 79.99m, Stock = 20, Category = "Electronics" },
            new Product { Name = "Monitor", Description = "4K Monitor", Price = 399.99m, Stock = 10, Category = "Electronics" }
        };

        // This insert must likewise finish first, because the order items copy products[i].Id,
        // Name and Price.
        await context.Products.InsertManyAsync(products);
        Console.WriteLine($"✅ {products.Count} Products erstellt");

        // === Order-Operationen ===
        Console.WriteLine("\n--- Orders erstellen ---");

        // The first order belongs to Max and covers Laptop and Mouse at quantity 1 each: 1599.99 +
        // 29.99 = 1629.98, which is the TotalAmount set here.
        var order1 = new Order
        {
            OrderNumber = "ORD-2025-001",
            CustomerId = users[0].Id,
            OrderDate = DateTime.Now,
            TotalAmount = 1629.98m,
            Items = new List<OrderItem>
            {
                new OrderItem { ProductId = products[0].Id, ProductName = products[0].Name, Quantity = 1, UnitPrice = products[0].Price },
                new OrderItem { ProductId = products[1].Id, ProductName = products[1].Name, Quantity = 1, UnitPrice = products[1].Price }
            }
        };

        // The second order belongs to Anna and covers Keyboard and Monitor: 79.99 + 399.99 =
        // 479.98.
        var order2 = new Order
        {
            OrderNumber = "ORD-2025-002",
            CustomerId = users[1].Id,
            OrderDate = DateTime.Now.AddDays(-1),
            TotalAmount = 479.98m,
            Items = new List<OrderItem>
            {
                new OrderItem { ProductId = products[2].Id, ProductName = products[2].Name, Quantity = 1, UnitPrice = products[2].Price },
                new OrderItem { ProductId = products[3].Id, ProductName = products[3].Name, Quantity = 1, UnitPrice = products[3].Price }
            }
        };

        // The two orders are inserted one at a time, not through InsertManyAsync.
        await context.Orders.InsertAsync(order1);
        await context.Orders.InsertAsync(order2);
        Console.WriteLine($"✅ 2 Orders erstellt");

        // === Daten abfragen ===
        Console.WriteLine("\n--- Datenabfragen ---");

        // Alle Users
        var allUsers = await context.Users.FindAllAsync(false);
        Console.WriteLine($"\n📊 Gesamt Users: {allUsers.Count}");
        foreach (var user in allUsers)
        {
            Console.WriteLine($"  👤 {user.FirstName} {user.LastName} ({user.Email}) - {(user.IsActive ? "Aktiv" : "Inaktiv")}");
        }

        // Aktive Users
        var activeUsers = await context.Users.FindActiveUsersAsync();
        Console.WriteLine($"\n✅ Aktive Users: {activeUsers.Count}");

        // User nach Email suchen
        var foundUser = await context.Users.FindByEmailAsync("max@example.com");
        // The ! only silences the nullable warning; if no user has this email, reading FirstName
        // throws a NullReferenceException.
        Console.WriteLine($"\n🔍 User gefunden: {foundUser!.FirstName} {foundUser.LastName}");

        // Products auf Lager
        var inStock = await context.Products.FindInStockAsync();
        // All four products inserted above have positive stock (5, 50, 20, 10), so each of them is
        // listed.
        Console.WriteLine($"\n📦 Products auf Lager: {inStock.Count}");
        foreach (var product in inStock)
        {
            Console.WriteLine($"  💰 {product.Name}: {product.Price:C} (Stock: {product.Stock})");
        }

        // Orders nach Kunde
        var maxOrders = await context.Orders.FindByCustomerIdAsync(users[0].Id);
        // users[0] is Max, the customer set on order1, so that order is among the results.
        Console.WriteLine($"\n🛒 Orders von {users[0].FirstName}: {maxOrders.Count}");
        foreach (var order in maxOrders)
        {
            Console.WriteLine($"  📝 {order.OrderNumber}: {order.TotalAmount:C}");
            Console.WriteLine($"     Items: {order.Items.Count}");
            foreach (var item in order.Items)
            {
                Console.WriteLine($"       - {item.Quantity}x {item.ProductName} @ {item.UnitPrice:C}");
            }
        }

        // === Volltext-Suche ===
        Console.WriteLine("\n--- Volltext-Suche ---");

        // Both words appear in the laptop's Name and Description, the two Product fields marked
        // FullTextIndex.
        var searchResults = await context.Products.FullTextSearchAsync("laptop gaming");
        Console.WriteLine($"🔎 Suchergebnisse für 'laptop gaming': {searchResults.Count}");
        foreach (var product in searchResults)
        {
            Console.WriteLine($"  ✨ {product.Name}: {product.Description}");
        }

        // === Statistiken ===
        Console.WriteLine("\n--- Statistiken ---");

        Console.WriteLine($"👥 Gesamt Users: {await context.Users.CountAsync(false)}");
        Console.WriteLine($"📦 Gesamt Products: {await context.Products.CountAsync(false)}");
        Console.WriteLine($"🛒 Gesamt Orders: {await context.Orders.CountAsync(false)}");

        // The total comes from summing the stored TotalAmount values, not the line items.
        var totalSales = await context.Orders.GetTotalSalesAsync();
        Console.WriteLine($"💰 Gesamt Umsatz: {totalSales:C}");

        // === XML-Struktur anzeigen ===
        Console.WriteLine("\n=== Resultierende XML-Struktur ===");
        // The layout below is fixed text written for display; it is not produced from the actual
        // file.
        Console.WriteLine("simple_app.xml:");
        Console.WriteLine("  <Root>");
        Console.WriteLine("    <Repository Name=\"Users\">");
        Console.WriteLine("      <User Id=\"...\" Deleted=\"false\" Inserted=\"...\" Updated=\"...\">");
        Console.WriteLine("        <FirstName>Max</FirstName>");
        Console.WriteLine("        <LastName>Mustermann</LastName>");
        Console.WriteLine("        <Email>max@example.com</Email>");
        Console.WriteLine("        <Age>30</Age>");
        Console.WriteLine("        <IsActive>true</IsActive>");
        Console.WriteLine("        <FullTextSearchData>Max Mustermann max@example.com</FullTextSearchData>");
        Console.WriteLine("      </User>");
        Console.WriteLine("    </Repository>");
        Console.WriteLine("    <Repository Name=\"Products\">");
        Console.WriteLine("      <Product Id=\"1\" Deleted=\"false\" ...>");
        Console.WriteLine("        <Name>Laptop</Name>");
        Console.WriteLine("        <Description>Gaming Laptop</Description>");
        Console.WriteLine("        <Price>1599.99</Price>");
        Console.WriteLine("        ...");
        Console.WriteLine("      </Product>");
        Console.WriteLine("    </Repository>");
        Console.WriteLine("    <Repository Name=\"Orders\">");
        Console.WriteLine("      <Order Id=\"...\" ...>");
        Console.WriteLine("        <OrderNumber>ORD-2025-001</OrderNumber>");
        Console.WriteLine("        <Items>");
        Console.WriteLine("          <Item>");
        Console.WriteLine("            <ProductId>1</ProductId>");
        Console.WriteLine("            <ProductName>Laptop</ProductName>");
        Console.WriteLine("            ...");
        Console.WriteLine("          </Item>");
        Console.WriteLine("        </Items>");
        Console.WriteLine("      </Order>");
        Console.WriteLine("    </Repository>");
        Console.WriteLine("  </Root>");

        Console.WriteLine("\n✅ KEINE XML-Attribute verwendet!");
        Console.WriteLine("✅ Entity-Namen = Klassenname (User, Product, Order)");
        Console.WriteLine("✅ Property-Namen = XML-Element-Namen (FirstName, LastName, etc.)");
        // These closing lines are printed text only; no code here checks the naming rules they
        // describe.
        Console.WriteLine("✅ Repository-Namen = Klassenname + 's' (Users, Products, Orders)");

        Console.WriteLine("\nDrücken Sie eine Taste zum Beenden...");
        // Waits for a key so the output stays visible before the program exits.
        Console.ReadKey();
    }
}
