/*
 * Builds a small shop database in one XML file and queries it back through four repositories that
 * hang off a single context. OrderRepository and CategoryRepository add filtered lookups on top of
 * the inherited FindAsync, and each lookup leaves out entities whose Deleted flag is set.
 * ShopDbContext binds itself to the connection named MainDb and creates its repositories after the
 * base constructor has prepared the file. Main inserts categories, products, users and orders in
 * that order, because later records copy Id values from earlier ones, and then runs queries and
 * counts against the same context.
 */
using WelnoTix.Attributes;
using WelnoTix.XmlDbFramework;

namespace MultiRepositoryExample
{
    // Order repository
    public class OrderRepository : XmlRepository<Order, string>
    {
        public OrderRepository(XmlDbContext context) : base(context)
        {
        }

        /// <summary>
        /// Matches CustomerId exactly as a string and skips soft-deleted orders, so an order with
        /// Deleted set to true never appears even when the customer matches.
        /// </summary>
        public async Task<List<Order>> FindByCustomerIdAsync(string customerId)
        {
            return await FindAsync(o => o.CustomerId == customerId && !o.Deleted);
        }

        /// <summary>
        /// The cutoff is now minus the given days, and the bound is inclusive. With days = 7, an
        /// order dated 2 days ago (like order2 in Main) passes and one dated 8 days ago does not.
        /// Both this code and Main use local time. With days = 0 only orders dated at or after the
        /// moment of the call pass, and a negative value moves the cutoff into the future.
        /// </summary>
        public async Task<List<Order>> FindRecentOrdersAsync(int days)
        {
            var cutoffDate = DateTime.Now.AddDays(-days);
            return await FindAsync(o => o.OrderDate >= cutoffDate && !o.Deleted);
        }
    }

    // Category repository
    public class CategoryRepository : XmlRepository<Category, int>
    {
        public CategoryRepository(XmlDbContext context) : base(context)
        {
        }

        /// <summary>
        /// A category counts as a root only when ParentCategoryId is null, and deleted categories
        /// are skipped.
        /// </summary>
        public async Task<List<Category>> FindRootCategoriesAsync()
        {
            return await FindAsync(c => c.ParentCategoryId == null && !c.Deleted);
        }

        /// <summary>
        /// Returns direct children only, so walking deeper takes one call per level, as Main does.
        /// </summary>
        public async Task<List<Category>> FindSubCategoriesAsync(int parentId)
        {
            return await FindAsync(c => c.ParentCategoryId == parentId && !c.Deleted);
        }
    }

    // Shop-Datenbank Context mit mehreren Repositories
    [XmlConnectionName("MainDb")]
    public class ShopDbContext : XmlDbContext
    {
        /// <summary>
        /// base(config) runs first, so the XML file and its change stamp exist before the
        /// repositories are created, and each repository receives this context. The
        /// XmlConnectionName attribute on this class makes GetConnection look up MainDb, so the
        /// configuration must contain a connection with that exact name or GetConnection throws.
        /// </summary>
        public ShopDbContext(XmlDbConfiguration config) : base(config)
        {
            Users = new UserRepository(this);
            Products = new ProductRepository(this);
            Orders = new OrderRepository(this);
            Categories = new CategoryRepository(this);
        }

        public UserRepository Users { get; set; }
        public ProductRepository Products { get; set; }
        public OrderRepository Orders { get; set; }
        public CategoryRepository Categories { get; set; }
    }


    public class Program
    {
        /// <summary>
        /// The configuration below gives only a bare file name, so GetXmlFilePath places
        /// shop_database.xml in an XMLData folder beside the framework assembly and creates that
        /// folder and the file when they are missing.
        /// </summary>
        public static async Task Main(string[] args)
        {
            Console.WriteLine("=== Multi-Repository XML Database Demo ===\n");

            // Konfiguration ohne Connection Strings - Framework erstellt intern die Verbindungen
            var config = new XmlDbConfiguration
            {
                Connections = new List<XmlConnection>()
                {
                    new XmlConnection(){ Name = "MainDb", FileName = "shop_database.xml"}
                }
            };

            // Context erstellen
            var context = new ShopDbContext(config);

            // === KATEGORIEN ERSTELLEN ===
            Console.WriteLine("--- Kategorien erstellen ---");
            // Categories are inserted one at a time because each child reads its parent's Id after
            // the parent's insert has finished. Electronics becomes the root, Computers its child
            // and Laptops a grandchild.
            var electronics = new Category
            {
                Name = "Electronics",
                Description = "Electronic devices"
            };
            // This insert is awaited before Computers is built, so electronics.Id holds whatever
            // value the insert left on the entity.
            await context.Categories.InsertAsync(electronics);

            var computers = new Category
            {
                Name = "Computers",
                Description = "Desktop and Laptop computers",
                ParentCategoryId = electronics.Id
            };
            await context.Categories.InsertAsync(computers);

            var laptops = new Category
            {
                Name = "Laptops",
                Description = "Portable computers",
                ParentCategoryId = computers.Id
            };
            await context.Categories.InsertAsync(laptops);

            // The Ids are printed after all three inserts and show the values the objects hold at
            // that point.
            Console.WriteLine($"Kategorie erstellt: {electronics.Name} (ID: {electronics.Id})");
            Console.WriteLine($"Unterkategorie erstellt: {computers.Name} (ID: {computers.Id})");
            Console.WriteLine($"Unterkategorie erstellt: {laptops.Name} (ID: {laptops.Id})");

            // === PRODUKTE ERSTELLEN ===
            Console.WriteLine("\n--- Produkte erstellen ---");
            // No Id is set here. The orders further down copy products[0].Id and products[3].Id
            // only after InsertManyAsync has run.
            var products = new List<Product>
            {
                new Product
                {
                    Name = "Gaming Laptop Pro",
                    Description = "High-end gaming laptop",
                    Price = 1599.99m,
                    Stock = 5
                },
                new Product
                {
                    Name = "Business Laptop",
                    Description = "Professional laptop for work",
                    Price = 999.99m,
                    Stock = 10
                },
                new Product
                {
                    Name = "Ultrabook",
                    Description = "Thin and light laptop",
                    Price = 1299.99m,
                    Stock = 7
                },
                new Product
                {
                    Name = "Budget Laptop",
                    Description = "Affordable laptop",
                    Price = 499.99m,
                    Stock = 15
                }
            };

            // The whole list goes in through one call. The orders index into this list, so its
            // order matters: index 0 is Gaming Laptop Pro and index 3 is Budget Laptop.
            await context.Products.InsertManyAsync(products);
            Console.WriteLine($"{products.Count} Produkte erstellt");

            // === USER ERSTELLEN ===
            Console.WriteLine("\n--- Benutzer erstellen ---");
            // Max (index 0) and Anna (index 1) are referenced by the orders below, and Peter has
            // no order.
            var users = new List<User>
            {
                new User { FirstName = "Max", LastName = "Mustermann", Email = "max@example.com", Age = 30 },
                new User { FirstName = "Anna", LastName = "Schmidt", Email = "anna@example.com", Age = 25 },
                new User { FirstName = "Peter", LastName = "Müller", Email = "peter@example.com", Age = 35 }
            };

            // This must complete before the orders are built, since their CustomerId values copy
            // users[0].Id and users[1].Id.
            await context.Users.InsertManyAsync(users);
            Console.WriteLine($"{users.Count} Benutzer erstellt");

            // === BESTELLUNGEN ERSTELLEN ===
            Console.WriteLine("\n--- Bestellungen erstellen ---");
            // order1 is dated now and order2 two days back, so both fall inside the 7-day window
            // queried later. ProductName and UnitPrice are copied from the product when the item
            // is built, so later changes to the product do not alter the item.
            var order1 = new Order
            {
                OrderNumber = "ORD-2025-001",
                CustomerId = users[0].Id,
                OrderDate = DateTime.Now,
                TotalAmount = 1599.99m,
                Items = new List<OrderItem>
                {
                    new OrderItem
                    {
                        ProductId = products[0].Id,
                        ProductName = products[0].Name,
                        Quantity = 1,
                        UnitPrice = products[0].Price
                    }
                }
            };

            var order2 = new Order
            {
                OrderNumber = "ORD-2025-002",
                CustomerId = users[1].Id,
                OrderDate = DateTime.Now.AddDays(-2),
                TotalAmount = 1499.98m,
                Items = new List<OrderItem>
                {
                    new OrderItem
                    {
                        ProductId = products[3].Id,
                        ProductName = products[3].Name,
                        Quantity = 3,
                        UnitPrice = products[3].Price
                    }
                }
            };

            // Each order is inserted on its own. FindByCustomerIdAsync later reaches order1
            // through users[0].Id.
            await context.Orders.InsertAsync(order1);
            await context.Orders.InsertAsync(order2);
            Console.WriteLine("2 Bestellungen erstellt");

            // === DATEN ABFRAGEN ===
            Console.WriteLine("\n--- Datenabfragen ---");

            // Alle Benutzer
            var allUsers = await context.Users.FindAllAsync();
            Console.WriteLine($"\nGesamt Benutzer: {allUsers.Count}");
            foreach (var user in allUsers)
            {
                Console.WriteLine($"  - {user.FirstName} {user.LastName} ({user.Email})");
            }

            // Produkte auf Lager
            var inStockProducts = await context.Products.FindInStockAsync();
            Console.WriteLine($"\nProdukte auf Lager: {inStockProducts.Count}");
            foreach (var product in inStockProducts)
            {
                // The C format uses the current culture's currency symbol, so the printed prices
                // depend on the machine's locale.
                Console.WriteLine($"  - {product.Name}: {product.Price:C} (Stock: {product.Stock})");
            }

            // Produkte in Preisrange
            var affordableProducts = await context.Products.FindByPriceRangeAsync(0, 1000);
            // Only the count is printed. Which prices count as under 1000 depends on how
            // FindByPriceRangeAsync treats its bounds.
            Console.WriteLine($"\nProdukte unter 1000€: {affordableProducts.Count}");

            // Bestellungen eines Kunden
            var maxOrders = await context.Orders.FindByCustomerIdAsync(users[0].Id);
            // Max is users[0] and the customer of order1, while order2 belongs to Anna, so order1
            // is the only order this run creates for him.
            Console.WriteLine($"\nBestellungen von {users[0].FirstName}: {maxOrders.Count}");
            foreach (var order in maxOrders)
            {
                Console.WriteLine($"  - {order.OrderNumber}: {order.TotalAmount:C} ({order.Items.Count} Items)");
            }

            // Neue Bestellungen
            var recentOrders = await context.Orders.FindRecentOrdersAsync(7);
            // order1 (dated now) and order2 (dated two days ago) both lie inside the 7-day cutoff.
            Console.WriteLine($"\nBestellungen der letzten 7 Tage: {recentOrders.Count}");

            // Kategorien-Hierarchie
            var rootCategories = await context.Categories.FindRootCategoriesAsync();
            Console.WriteLine($"\nHauptkategorien: {rootCategories.Count}");
            // Prints at most three levels: roots, their children and their grandchildren. Deeper
            // categories are not shown, and every category printed at the first two levels
            // triggers another FindSubCategoriesAsync call.
            foreach (var category in rootCategories)
            {
                Console.WriteLine($"  - {category.Name}");
                var subCategories = await context.Categories.FindSubCategoriesAsync(category.Id);
                foreach (var subCat in subCategories)
                {
                    Console.WriteLine($"    └─ {subCat.Name}");
                    var subSubCategories = await context.Categories.FindSubCategoriesAsync(subCat.Id);
                    foreach (var subSubCat in subSubCategories)
                    {
                        Console.WriteLine($"       └─ {subSubCat.Name}");
                    }
                }
            }

            // Volltext-Suche
            Console.WriteLine("\n--- Volltext-Suche ---");
            var searchResults = await context.Products.FullTextSearchAsync("gaming laptop");
            Console.WriteLine($"Suchergebnisse für 'gaming laptop': {searchResults.Count}");
            foreach (var product in searchResults)
            {
                Console.WriteLine($"  - {product.Name}: {product.Description}");
            }

            // Statistiken
            Console.WriteLine("\n--- Statistiken ---");
            Console.WriteLine($"Gesamt Benutzer: {await context.Users.CountAsync()}");
            Console.WriteLine($"Gesamt Produkte: {await context.Products.CountAsync()}");
            Console.WriteLine($"Gesamt Bestellungen: {await context.Orders.CountAsync()}");
            Console.WriteLine($"Gesamt Kategorien: {await context.Categories.CountAsync()}");

            Console.WriteLine("\n=== Die XML-Datei 'shop_database.xml' enthält jetzt alle 4 Repositories! ===");
            Console.WriteLine("\nStruktur:");
            // The structure is printed as fixed text, and nothing here reads the file back to
            // produce it.
            Console.WriteLine("<Root>");
            Console.WriteLine("  <Repository Name=\"Users\">...</Repository>");
            Console.WriteLine("  <Repository Name=\"Products\">...</Repository>");
            Console.WriteLine("  <Repository Name=\"Orders\">...</Repository>");
            Console.WriteLine("  <Repository Name=\"Categories\">...</Repository>");
            Console.WriteLine("</Root>");

            Console.WriteLine("\nDrücken Sie eine Taste zum Beenden...");
            // Blocks until a key is pressed. Console.ReadKey throws InvalidOperationException when
            // console input is redirected.
            Console.ReadKey();
        }
    }
}
