using WelnoTix.XmlDbFramework;
using System.Xml.Serialization;
using System.Linq.Expressions;

namespace MultiRepositoryExample;

// Entity-Klassen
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
}

// Repositories
public class UserRepository : XmlRepository<User, string>
{
    public UserRepository(XmlDbContext context) : base(context) { }

    public async Task<User?> FindByEmailAsync(string email)
    {
        // Email has no default value in this class, so a user stored without an email has a
        // null Email; the static comparison treats that as no match.
        return await FindOneAsync(u => string.Equals(u.Email, email, StringComparison.OrdinalIgnoreCase));
    }
}

public class ProductRepository : XmlRepository<Product, int>
{
    public ProductRepository(XmlDbContext context) : base(context) { }

    public async Task<List<Product>> FindInStockAsync()
    {
        return await FindAsync(p => p.Stock > 0 && !p.Deleted);
    }

    public async Task<List<Product>> FindByPriceRangeAsync(decimal minPrice, decimal maxPrice)
    {
        // Both price bounds are inclusive: the range 29.99 to 79.99 includes items priced at
        // exactly 29.99 and at exactly 79.99.
        return await FindAsync(p => p.Price >= minPrice && p.Price <= maxPrice && !p.Deleted);
    }
}
