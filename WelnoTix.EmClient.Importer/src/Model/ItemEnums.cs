namespace WelnoTix.EmClient.Importer.Model;

/// <summary>Art eines importierbaren Inhalts; die Zahl steht auch in Uebertragungspaketen.</summary>
public enum ItemKind
{
    Signature,
    Snippet,
    Template
}

/// <summary>Stand eines Inhalts gegenueber dem Bestand von eM Client.</summary>
public enum ItemStatus
{
    New,
    Exists,
    Locked
}
