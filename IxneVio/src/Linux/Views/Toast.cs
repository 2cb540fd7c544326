using System;
using System.Linq;
using System.Runtime.CompilerServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Controls.ApplicationLifetimes;
using Avalonia.Controls.Notifications;
using Avalonia.Threading;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Kurzer Hinweis, der einige Sekunden unten im aktiven Fenster steht und von selbst verschwindet.</summary>
public static class Toast
{
    private static readonly TimeSpan Duration = TimeSpan.FromSeconds(4);
    private static readonly ConditionalWeakTable<Window, WindowNotificationManager> Managers = new();

    public static void Info(string text)
    {
        Dispatcher.UIThread.Post(() =>
        {
            var owner = (Application.Current?.ApplicationLifetime as IClassicDesktopStyleApplicationLifetime)?.Windows
                .FirstOrDefault(w => w.IsActive);
            if (owner is null)
                return;
            var manager = Managers.GetValue(owner, w => new WindowNotificationManager(w)
            {
                Position = NotificationPosition.BottomCenter,
                MaxItems = 3
            });
            manager.Show(new Notification(null, text, NotificationType.Information, Duration));
        });
    }
}
