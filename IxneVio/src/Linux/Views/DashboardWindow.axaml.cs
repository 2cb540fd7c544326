/*
 * Declares an immutable positional record of seven string fields that compares by value.
 */
#nullable enable

using Avalonia.Controls;
using Avalonia.Interactivity;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public sealed record PhoneResultRow(
	string Date,
	string From,
	string Subject,
	string Number,
	string Name,
	string Source,
	string International);
