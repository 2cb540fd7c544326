/*
 * Saves and restores a form's position, size and maximized state through UserSettingsStore, using
 * control "Window" and key "Bounds" in the form "X;Y;Width;Height;State". Both methods return
 * early when no database is configured and swallow every exception, so a failed read, parse or
 * write leaves the form and the stored value as they were.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;

namespace WelnoTix.WinForm.Controls
{
    // Position/Groesse/Maximiert-Zustand einer Form als benutzerspezifische Einstellung.
    // Die Form kennt nur ihren Namen als Settings-Key; das konkrete Schema steht hier.
    internal static class WindowBoundsStore
    {
        private const string SettingsControl = "Window";
        private const string SettingsKeyBounds = "Bounds";

        public static void Restore(Form form, string settingsForm)
        {
            if (!UserSettingsStore.IsConfigured)
                return;

            try
            {
                string? raw = UserSettingsStore.Get(settingsForm, SettingsControl, SettingsKeyBounds);
                if (string.IsNullOrWhiteSpace(raw))
                    return;

                // For example, "100;50;800;600;Max" yields the rectangle (100,50,800,600) and a
                // maximized window.
                var parts = raw!.Split(';');
                // If a part is not an integer, int.Parse throws and the catch below ignores the
                // whole value.
                if (parts.Length < 4)
                    return;

                var bounds = new Rectangle(
                    int.Parse(parts[0]), int.Parse(parts[1]), int.Parse(parts[2]), int.Parse(parts[3]));

                // A stored size below the form's MinimumSize is discarded.
                if (bounds.Width < form.MinimumSize.Width || bounds.Height < form.MinimumSize.Height)
                    return;

                // sicherstellen, dass das Fenster (zumindest teilweise) auf einem aktuellen Bildschirm liegt
                if (!Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(bounds)))
                    return;

                // Manual start position makes the form use the assigned Bounds rather than a
                // system-chosen location.
                form.StartPosition = FormStartPosition.Manual;
                form.Bounds = bounds;

                // The fifth part is optional, and without "Max" the window keeps its normal state.
                if (parts.Length > 4 && parts[4] == "Max")
                    form.WindowState = FormWindowState.Maximized;
            }
            catch
            {
            }
        }

        public static void Save(Form form, string settingsForm)
        {
            if (!UserSettingsStore.IsConfigured)
                return;

            try
            {
                // Outside the normal state, RestoreBounds gives the unmaximized rectangle, so that
                // rectangle is stored. A minimized form is saved as "Normal".
                var bounds = form.WindowState == FormWindowState.Normal ? form.Bounds : form.RestoreBounds;
                string state = form.WindowState == FormWindowState.Maximized ? "Max" : "Normal";

                UserSettingsStore.Set(settingsForm, SettingsControl, SettingsKeyBounds,
                    $"{bounds.X};{bounds.Y};{bounds.Width};{bounds.Height};{state}");
            }
            catch
            {
            }
        }
    }
}
