/*
 * Part of the salutation data window that provides a reusable row template and handles the server
 * upload of the data. CheckUploadAsync asks the server through the session's salutation service
 * whether uploading is allowed, then shows or hides the export button and the all-languages box
 * together. ExportAsync asks for confirmation, saves local edits, uploads, reloads and reports the
 * returned version. Both methods return without doing anything when there is no session or no
 * feedback identity.
 */
using System;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Controls.Primitives;
using Avalonia.Controls.Templates;
using Avalonia.Data;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using WelnoTix.Feedback.Client;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Services;
using FluentIcons.Avalonia;

namespace WelnoTix.MailClient.IxneVio.Linux.Views
{
    /// <summary>
    /// Pflege der Vornamen, Titel und Anrede-Vorlagen. Die Daten lassen sich
    /// als neue Fassung für alle Benutzer auf den Lizenzserver hochladen; die
    /// Programme holen sie innerhalb eines Tages ab.
    /// </summary>
    public partial class SalutationDataWindow : Window
    {
        /// <summary>
        /// Row template for items that expose Label, Choices and SelectedIndex; the columns 3* and
        /// 2* give the label three fifths of the width and the combo box two fifths.
        /// </summary>
        internal static readonly FuncDataTemplate<object> ChoiceRowTemplate = new((_, _) =>
        {
            var grid = new Grid { ColumnDefinitions = new ColumnDefinitions("3*,2*") };

            var label = new TextBlock
            {
                VerticalAlignment = VerticalAlignment.Center,
                TextTrimming = TextTrimming.CharacterEllipsis
            };
            label.Bind(TextBlock.TextProperty, new Binding("Label"));
            grid.Children.Add(label);

            var choices = new ComboBox { HorizontalAlignment = HorizontalAlignment.Stretch };
            Grid.SetColumn(choices, 1);
            choices.Bind(ItemsControl.ItemsSourceProperty, new Binding("Choices"));
            // The two-way binding writes the user's choice back into the item's SelectedIndex.
            choices.Bind(SelectingItemsControl.SelectedIndexProperty,
                new Binding("SelectedIndex") { Mode = BindingMode.TwoWay });
            grid.Children.Add(choices);

            return grid;
        });

        /// <summary>
        /// Der Knopf zum Hochladen erscheint nur, wenn der Server es erlaubt;
        /// scheitert die Anfrage, entscheidet die eigene Administrator-Einstellung.
        /// </summary>
        private async Task CheckUploadAsync()
        {
            // Returning early here leaves the button's visibility as it was.
            if (_session is null)
                return;
            var identity = LinuxServices.CreateFeedbackIdentity();
            if (identity is null)
                return;
            try
            {
                // The identity's ApplyTo is handed over so the service can apply it to the server
                // request.
                bool canUpload = await _session.Salutations.CanUploadAsync(
                    identity.ApplyTo);

                ExportButton.IsVisible = canUpload;
            }
            catch (Exception ex)
            {
                // If the check fails, the button's visibility falls back to the loaded admin
                // setting.
                Log.Error("Berechtigung zum Hochladen der Anredendaten prüfen", ex);
                // Einstellung der geladenen Daten: dem Programm schadet ein
                // verpasster Knopf nicht, also wie bisher die eigene Möglichkeit.
                ExportButton.IsVisible = _session.Settings.IsAdmin;
            }
            // The all-languages box always follows the button, whether its visibility came from
            // the server or from the fallback.
            AllLanguagesBox.IsVisible = ExportButton.IsVisible;
        }

        private async Task ExportAsync()
        {
            if (_session is null)
                return;
            FeedbackIdentity? identity = LinuxServices.CreateFeedbackIdentity();
            if (identity is null)
                return;
            bool ok = await Dialogs.ConfirmAsync(this, Title ?? "",
                L.T("Vornamen, Titel und Anrede-Vorlagen samt Ihren eigenen Änderungen als neue Fassung für alle Benutzer auf den Lizenzserver hochladen? Die Programme holen sie innerhalb eines Tages."));
            if (!ok)
                return;
            // Disabling the button stops a second upload while one is running; finally turns it
            // back on on every path.
            ExportButton.IsEnabled = false;
            Cursor = new Cursor(StandardCursorType.Wait);
            try
            {
                // Saving first makes sure the user's own changes are part of the uploaded version.
                await SaveAsync();
                string version = await _session.Salutations.UploadAsync(
                    identity.ApplyTo);
                // Reloading makes the window show the data as it stands after the upload.
                await LoadDataAsync();
                // The wait cursor is cleared before the dialog opens so it does not stay while the
                // message is shown.
                Cursor = null;
                await Dialogs.InfoAsync(this, Title ?? "",
                    L.T("Hochgeladen (Fassung {0}). Die Programme der Benutzer holen sie innerhalb eines Tages.",
                        VersionText(version)));
            }
            catch (Exception ex)
            {
                Cursor = null;
                // Any failure in saving, uploading or reloading ends up in this error dialog.
                await Dialogs.ErrorAsync(this, L.T("Anredendaten hochladen"), ex);
            }
            finally
            {
                Cursor = null;
                ExportButton.IsEnabled = true;
            }
        }
    }
}
