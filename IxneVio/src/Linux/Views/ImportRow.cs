/*
 * Displays a list of Outlook import entries as checkable rows. A row is either a plain section
 * header (no entry) or wraps one OutlookImportEntry. Its display properties derive their text from
 * that entry, and checking a row writes the choice back into the entry and notifies the owner
 * through a callback.
 */
using System;
using Avalonia;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media;
using WelnoTix.MailClient.IxneVio.Import;
using WelnoTix.MailClient.IxneVio.Services;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public sealed class ImportRow : Observable
{
	public string Header { get; } = string.Empty;

	private ImportRow(string header)
	{
		Header = header;
	}

	public ImportRow(OutlookImportEntry entry, Action changed)
	{
		Entry = entry;
		_changed = changed;
		_isChecked = entry.Selected;
	}

	public static ImportRow ForHeader(string header) => new(header);

	public OutlookImportEntry Entry { get; }
	public bool IsHeader => Entry == null;
	public bool IsEntry => Entry != null;
	/// <summary>
	/// An entry with an empty name shows a localized placeholder, and an empty detail falls back to
	/// the entry's source.
	/// </summary>
	public string Name => Entry != null ? (Entry.Name.Length > 0 ? Entry.Name : L.T("(ohne Namen)")) : string.Empty;
	public string Kind => Entry != null ? L.T(Entry.KindText) : string.Empty;
	public string Detail => Entry != null ? (Entry.Detail.Length > 0 ? Entry.Detail : Entry.Source) : string.Empty;
	public string Status => Entry?.StatusText ?? string.Empty;
	public bool CanCheck => Entry?.IsImportable ?? false;
	/// <summary>
	/// Rows that cannot be imported are dimmed to 0.55 opacity; header rows keep full opacity.
	/// </summary>
	public double Opacity => Entry?.IsImportable == false ? 0.55 : 1;

	private readonly Action _changed;
	private bool? _isChecked;

	public bool? IsChecked
	{
		get => _isChecked;
		set
		{
			// Header rows ignore the value, so their check state stays null.
			if (Entry == null)
				return;

			// Null, false, or true on a non-importable entry all become false, so such a row can
			// never end up selected.
			var checkedValue = value == true && Entry.IsImportable;
			Set(ref _isChecked, checkedValue);
			Entry.Selected = checkedValue;
			_changed?.Invoke();
		}
	}
}
