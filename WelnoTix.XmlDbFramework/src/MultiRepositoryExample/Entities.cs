using WelnoTix.XmlDbFramework;
using System.Xml.Serialization;

namespace MultiRepositoryExample;

[XmlRoot("Product")]
[XmlCollectionName("Products")]
public class Product : XmlEntity<int>
{
    [FullTextIndex]
    [XmlElement("Name")]
    public string Name { get; set; } = string.Empty;

    [FullTextIndex]
    [XmlElement("Description")]
    public string Description { get; set; } = string.Empty;

    [XmlElement("Price")]
    public decimal Price { get; set; }

    [XmlElement("Stock")]
    public int Stock { get; set; }
}

[XmlRoot("Order")]
[XmlCollectionName("Orders")]
public class Order : XmlEntity<string>
{
    [XmlElement("OrderNumber")]
    public string OrderNumber { get; set; } = string.Empty;

    [XmlElement("CustomerId")]
    public string CustomerId { get; set; } = string.Empty;

    [XmlElement("OrderDate")]
    public DateTime OrderDate { get; set; } = DateTime.Now;

    [XmlElement("TotalAmount")]
    public decimal TotalAmount { get; set; }

    [XmlArray("Items")]
    [XmlArrayItem("Item")]
    public List<OrderItem> Items { get; set; } = new();
}

public class OrderItem
{
    public int ProductId { get; set; }

    public string ProductName { get; set; } = string.Empty;

    public int Quantity { get; set; }

    public decimal UnitPrice { get; set; }
}

[XmlRoot("Category")]
[XmlCollectionName("Categories")]
public class Category : XmlEntity<int>
{
    [FullTextIndex]
    [XmlElement("Name")]
    public string Name { get; set; } = string.Empty;

    [XmlElement("Description")]
    public string Description { get; set; } = string.Empty;

    [XmlElement("ParentCategoryId")]
    public int? ParentCategoryId { get; set; }
}
