/*
 * Works out where each connection's XML file lives, creates missing files with an empty Root
 * element, and tracks changes through a companion text file that holds the time of the last write.
 * The constructor stores the connections and initializes them at once, so every file and its
 * folder exist once a context is built. WriteLastChangedTime and NeedsReload share an in-memory
 * map keyed by connection Name, or by FileName when Name is null. Writing records the new time,
 * and NeedsReload compares the file's stamp with the remembered value. GetConnection picks a
 * context's connection from its XmlConnectionName attribute and otherwise falls back to the first
 * one.
 */
using Microsoft.Extensions.DependencyInjection;
using System.Reflection;

namespace WelnoTix.XmlDbFramework
{
    /// <summary>
    /// Connections must not be null, because the context constructor iterates the list.
    /// AddXmlDbContext additionally rejects an empty list.
    /// </summary>
    public class XmlDbConfiguration
    {
        public List<XmlConnection> Connections { get; set; }
    }

    public class XmlConnection
    {
        public string Name { get; set; }
        public string FileName { get; set; }
        public string Username { get; set; }
        public string Password { get; set; }
    }

    public abstract class XmlDbContext : IXmlDbContext
    {
        private readonly XmlDbConfiguration config;

        /// <summary>
        /// The setter replaces the list without creating files or seeding change times, which
        /// happens only in the constructor.
        /// </summary>
        private List<XmlConnection> connections;
        public List<XmlConnection> Connections
        {
            get { return connections; }
            set
            {
                connections = value;
            }
        }

        // Tracking für Änderungen
        private Dictionary<string, DateTime> lastChangedTimes = new Dictionary<string, DateTime>();

        public XmlDbContext(XmlDbConfiguration config)
        {
            this.config = config;
            connections = config.Connections;

            // This runs before any subclass constructor body, so a subclass such as ShopDbContext
            // can rely on its files existing.
            InitializeConnections();
        }

        /// <summary>
        /// A rooted FileName is returned unchanged. A relative one goes into an XMLData folder
        /// beside the assembly that contains this class, and the folder is created as a side
        /// effect. For example, shop_database.xml becomes the assembly folder, then XMLData, then
        /// shop_database.xml.
        /// </summary>
        public string GetXmlFilePath(XmlConnection connection)
        {            
            if (connection == null) throw new ArgumentNullException(nameof(connection));

            string fileName = connection.FileName;

            // Wenn es bereits ein vollständiger Pfad ist, zurückgeben
            if (Path.IsPathRooted(fileName))
            {
                return fileName;
            }

            // Pfad zur ausführenden Assembly holen
            string assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);

            // Ordner "XMLData" erstellen, falls nicht vorhanden
            string dataFolder = Path.Combine(assemblyLocation, "XMLData");
            if (!Directory.Exists(dataFolder))
            {
                Directory.CreateDirectory(dataFolder);
            }

            // Vollständigen Pfad zurückgeben
            return Path.Combine(dataFolder, fileName);
        }

        /// <summary>
        /// The stamp file sits in the same folder as the data file, with _lastchanged.txt in place
        /// of the extension, so shop_database.xml gives shop_database_lastchanged.txt.
        /// </summary>
        public string GetLastChangedFilePath(XmlConnection connection)
        {
            string xmlFilePath = GetXmlFilePath(connection);
            string directory = Path.GetDirectoryName(xmlFilePath);
            string fileNameWithoutExt = Path.GetFileNameWithoutExtension(xmlFilePath);

            return Path.Combine(directory, $"{fileNameWithoutExt}_lastchanged.txt");
        }

        /// <summary>
        /// A missing, unreadable or unparsable stamp yields DateTime.MinValue in each case, so a
        /// connection cached with MinValue counts as unchanged until a real stamp is written.
        /// </summary>
        public DateTime ReadLastChangedTime(XmlConnection connection)
        {
            string lastChangedFile = GetLastChangedFilePath(connection);

            if (!File.Exists(lastChangedFile))
            {
                return DateTime.MinValue;
            }

            try
            {
                string content = File.ReadAllText(lastChangedFile);
                if (DateTime.TryParse(content, out DateTime result))
                {
                    return result;
                }
            }
            catch
            {
                // Bei Fehler einfach MinValue zurückgeben
            }

            return DateTime.MinValue;
        }

        public void WriteLastChangedTime(XmlConnection connection)
        {
            string lastChangedFile = GetLastChangedFilePath(connection);
            DateTime now = DateTime.Now;

            // The round-trip "O" format keeps full precision and the offset, so the text that
            // ReadLastChangedTime parses back matches the value cached below.
            File.WriteAllText(lastChangedFile, now.ToString("O"));

            // Name takes precedence over FileName, so two connections with the same Name share one
            // cache entry.
            string connectionKey = connection.Name ?? connection.FileName;
            lastChangedTimes[connectionKey] = now;
        }

        /// <summary>
        /// Returns true the first time a key is seen and whenever the stamp differs from the
        /// remembered value, and stores the new value each time, so a second call with no new write
        /// returns false. InitializeConnections seeds every configured key, so the first call after
        /// construction returns true only if the stamp changed in between.
        /// </summary>
        public bool NeedsReload(XmlConnection connection)
        {
            string connectionKey = connection.Name ?? connection.FileName;
            DateTime currentTime = ReadLastChangedTime(connection);

            // Noch nie gelesen
            if (!lastChangedTimes.ContainsKey(connectionKey))
            {
                lastChangedTimes[connectionKey] = currentTime;
                return true;
            }

            // Zeit hat sich geändert
            if (lastChangedTimes[connectionKey] != currentTime)
            {
                lastChangedTimes[connectionKey] = currentTime;
                return true;
            }

            return false;
        }

        /// <summary>
        /// For a missing file, writes a Root element with no children and then a fresh stamp. For
        /// an existing file, only seeds the cache from its stamp, which gives MinValue when no
        /// stamp file exists.
        /// </summary>
        private void InitializeConnections()
        {
            foreach (var connection in connections)
            {
                string xmlFilePath = GetXmlFilePath(connection);
                if (!File.Exists(xmlFilePath))
                {
                    // Erstelle Verzeichnis falls nicht vorhanden
                    string? directory = Path.GetDirectoryName(xmlFilePath);
                    if (!Directory.Exists(directory))
                    {
                        Directory.CreateDirectory(directory);
                    }

                    // Erstelle XML-Datei
                    File.WriteAllText(xmlFilePath, "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<Root>\r\n</Root>");
                    WriteLastChangedTime(connection);
                }
                else
                {
                    // Initialisiere lastChangedTimes mit aktuellem Wert
                    string connectionKey = connection.Name ?? connection.FileName;
                    lastChangedTimes[connectionKey] = ReadLastChangedTime(connection);
                }
            }
        }

        /// <summary>
        /// Inherited attributes count. Without an XmlConnectionName attribute, this returns the
        /// first connection, or null when the list is empty. With the attribute, the name must
        /// match exactly or a plain Exception is thrown.
        /// </summary>
        public XmlConnection? GetConnection()
        {
            var connectionName = GetType().GetCustomAttributes(typeof(XmlConnectionNameAttribute), true)
                                        ?.FirstOrDefault() as XmlConnectionNameAttribute;

            if (connectionName == null)
            {
                return connections.FirstOrDefault();
            }

            var connection = connections.FirstOrDefault(c => c.Name == connectionName.ConnectionName);
            if (connection == null)
            {
                throw new Exception($"Connection with name '{connectionName.ConnectionName}' not found.");
            }

            return connection;
        }

    }

    /// <summary>
    /// A class-level marker that GetConnection reads to choose a connection by name.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class XmlConnectionNameAttribute : Attribute
    {
        public string ConnectionName { get; }

        public XmlConnectionNameAttribute(string connectionName)
        {
            ConnectionName = connectionName;
        }
    }
}
