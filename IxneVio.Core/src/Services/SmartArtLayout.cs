namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// The six SmartArt layout groups — how the nodes relate to each other.
/// </summary>
public enum SmartArtLayout
{
    /// <summary>Items stacked in one column (stacked box, basic list).</summary>
    List,

    /// <summary>Items in a step sequence (step up/down process).</summary>
    Process,

    /// <summary>Steps arranged in a circle (basic cycle, cycle matrix).</summary>
    Cycle,

    /// <summary>One root fanning out into child columns (hierarchy, org chart).</summary>
    Hierarchy,

    /// <summary>Text beside a grid of quadrants (basic matrix, titled matrix).</summary>
    Matrix,

    /// <summary>Items stacked by rank — a widening tier per level (basic pyramid).</summary>
    Pyramid
}
