/*
 * Reads and writes three pane sizes as JSON in the app data folder, returning a new layout with
 * all sizes zero when the file is missing, unreadable or not valid JSON.
 */
using System.IO;
using System.Text.Json;

using WelnoTix.MailClient.IxneVio.Profiles;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>Pane widths/heights, stored as <c>layout.json</c> in the app data folder.</summary>
public sealed class PaneLayout
{
    public int FolderWidth { get; set; }
    public int ListWidth { get; set; }
    public int ListHeight { get; set; }

    private static string FilePath => Path.Combine(ProfileManager.AppDataFolder, "layout.json");

    public static PaneLayout Load()
    {
        try
        {
            if (File.Exists(FilePath))
            {
                // A file holding just the JSON literal null deserializes to null, so the fallback
                // still returns a default layout.
                return JsonSerializer.Deserialize<PaneLayout>(File.ReadAllText(FilePath)) ?? new PaneLayout();
            }
        }
        catch (Exception e) when (e is IOException or JsonException or UnauthorizedAccessException)
        {
        }

        return new PaneLayout();
    }

    public void Save()
    {
        try
        {
            // Creating the folder first lets the first save succeed before the folder exists.
            Directory.CreateDirectory(ProfileManager.AppDataFolder);
            File.WriteAllText(FilePath, JsonSerializer.Serialize(this));
        }
        // Best-effort UI layout persistence — never crash the app over it.
        catch (Exception e) when (e is IOException or UnauthorizedAccessException)
        {
        }
    }
}
