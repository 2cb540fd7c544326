/*
 * Shows or hides the main window's update notice depending on whether the coordinator has an
 * available release, alongside small helpers for grid placement and mail partner checks.
 */
using System;
using System.Net.Http;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Primitives;
using Avalonia.Input;
using Avalonia.Interactivity;
using Avalonia.Layout;
using Avalonia.Media;
using Avalonia.Media.Imaging;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class MainWindow : Window

{
    /// <summary>
    /// True when Partner returns any non-null value for the mail.
    /// </summary>
    private bool HasDeliveryPartner(MailItem mail) => Partner(mail) is not null;

    internal static void PlaceGrid(Control control, int row, int column)
    {
        Grid.SetRow(control, row);
        Grid.SetColumn(control, column);
    }

    private void RefreshUpdateNotice()
    {
        var release = UpdateCoordinator.Available;
        // Set before the early return so that a release going away hides the notice again.
        UpdateNotice.IsVisible = release is not null;
        if (release is null)
        {
            return;
        }

        // The release version fills the {0} slot of the localized text.
        UpdateNotice.Content = L.T("Update auf {0} verfügbar", release.Version);
        ToolTip.SetTip(UpdateNotice, L.T("Klicken, um IxneVio zu aktualisieren"));
    }
}
