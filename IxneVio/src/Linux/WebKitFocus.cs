using System.Runtime.InteropServices;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Platform;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.Linux;

// Meldet dem GtkWindow, in dem der WebKitWebView sitzt, einen Fokuswechsel
// (gtk_widget_send_focus_change) und holt beim Einblenden zusätzlich den
// Eingabefokus in die WebView. Der Anlass der Anfrage landet im Log.
public static class WebKitFocus
{
    private const string Gtk = "libgtk-3.so.0";
    private const string Gdk = "libgdk-3.so.0";
    private const int GdkFocusChange = 12;

    [DllImport(Gtk)] private static extern IntPtr gtk_widget_get_toplevel(IntPtr widget);
    [DllImport(Gtk)] private static extern IntPtr gtk_widget_get_window(IntPtr widget);
    [DllImport(Gtk)] private static extern void gtk_widget_grab_focus(IntPtr widget);
    [DllImport(Gtk)] private static extern int gtk_widget_send_focus_change(IntPtr widget, IntPtr gdkEvent);
    [DllImport(Gdk)] private static extern IntPtr gdk_event_new(int type);
    [DllImport(Gdk)] private static extern void gdk_event_free(IntPtr gdkEvent);
    [DllImport("libgobject-2.0.so.0")] private static extern IntPtr g_object_ref(IntPtr obj);

    public static async Task SetAsync(NativeWebView web, bool focused, string reason)
    {
        Log.Info("WebKit-Fokus " + (focused ? "ein" : "aus") + ": " + reason);
        // The log line above is written even when this returns early: off Linux, for a non-GTK
        // handle, or for a null WebKitWebView.
        if (!OperatingSystem.IsLinux() || web.TryGetPlatformHandle() is not IGtkWebViewPlatformHandle gtk ||
            gtk.WebKitWebView == IntPtr.Zero)
            return;
        var view = gtk.WebKitWebView;
        try
        {
            // GTK gehört dem Glib-Thread; der Aufruf kommt hier vom Avalonia-UI-Thread.
            await SpellChecking.RunOnGlibAsync(() =>
            {
                // Das toplevel ist das GtkWindow, in dem die WebView sitzt.
                var toplevel = gtk_widget_get_toplevel(view);
                // Without a GdkWindow no event is sent, and the WebView is not given input focus
                // either.
                var window = toplevel == IntPtr.Zero ? IntPtr.Zero : gtk_widget_get_window(toplevel);
                if (window == IntPtr.Zero)
                    return;
                // GdkEventFocus: type, window, send_event, in — die Felder stehen
                // hinter dem ersten Word.
                var evt = gdk_event_new(GdkFocusChange);
                try
                {
                    // The event type takes the first pointer-sized word, so window sits at
                    // nint.Size, send_event at 2*nint.Size and in two bytes later. On 64-bit that
                    // is 8, 16 and 18. The window is referenced because gdk_event_free releases
                    // the event's window.
                    Marshal.WriteIntPtr(evt, nint.Size, g_object_ref(window));
                    Marshal.WriteByte(evt, nint.Size * 2, 1);                       // send_event
                    Marshal.WriteInt16(evt, nint.Size * 2 + 2, focused ? (short)1 : (short)0); // in
                    gtk_widget_send_focus_change(toplevel, evt);
                }
                finally { gdk_event_free(evt); }
                // Focus is grabbed only after the focus-in event has gone out. Losing focus only
                // sends the event.
                if (focused)
                    gtk_widget_grab_focus(view);
            });
        }
        catch (Exception e) when (e is DllNotFoundException or EntryPointNotFoundException or InvalidOperationException)
        {
            // Only a missing GTK library or symbol, or a failed Glib dispatch, is logged and
            // swallowed. Other exceptions reach the caller.
            Log.Info("WebKit-Fokus: " + e.GetBaseException().Message);
        }
    }
}
