namespace WelnoTix.MongoDbFramework;

/// <summary>
/// Marker für MongoDB-Datenbankkontexte (siehe <see cref="MongoDbContext"/>).
/// </summary>
public interface IMongoDbContext
{
}
