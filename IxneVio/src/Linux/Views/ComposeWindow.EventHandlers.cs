/*
 * Adapts window and control events to the window's asynchronous routines: each handler is an async
 * void wrapper that awaits a Task-returning method, which keeps the event signature while the work
 * runs asynchronously. Two static properties hold values shared by every instance of the window.
 */
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using Avalonia.Platform.Storage;
using Avalonia.Threading;
using FluentIcons.Common;
using MailKit.Net.Smtp;
using Color = Avalonia.Media.Color;
using MimeKit;
using System.Collections.Concurrent;
using WelnoTix.Feedback.Client;
using WelnoTix.Licensing.Client;
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Net.Mail;
using System.Net.Http.Json;
using System.Text.Json;
using RadioButton = Avalonia.Controls.RadioButton;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>
/// A WYSIWYG editor that allows users to compose, read, format, and reply to
/// email messages.
/// </summary>
public partial class ComposeWindow : Window
{
	/// <summary>
	/// Static, so one value is shared by all compose windows in the process; it starts at 1.
	/// </summary>
	private static int LastTab { get; set; } = 1;
	private static bool DefaultRibbonVisible { get; set; } = true;
	
	/// <summary>
	/// Passes false; ShowQuoteImagesB is the same handler but passes true.
	/// </summary>
	private async void ShowQuoteImagesA(object? sender, RoutedEventArgs? e)
	{
		await ShowQuoteImagesAsync(false);
	}

	private async void InstallDictionaryA(object? sender, RoutedEventArgs? e)
	{
		await InstallDictionaryAsync();
	}

	private async void ShowQuoteImagesB(object? sender, RoutedEventArgs? e)
	{
		await ShowQuoteImagesAsync(true);
	}

	/// <summary>
	/// Takes plain EventArgs rather than RoutedEventArgs, matching a window-level event.
	/// </summary>
	private async void WindowOpenedA(object? sender, EventArgs e)
	{
		await OnOpenedAsync();
	}
}
