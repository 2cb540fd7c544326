/*
 * Shows an image attachment in a modal window and lets the user save its original bytes to a file
 * they choose. The data constructor decodes the bytes for display, disposes the bitmap when the
 * window closes, and wires up the buttons. ShowAsync builds the window and waits for it as a
 * dialog over the owner.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Media.Imaging;
using Avalonia.Platform.Storage;
using WelnoTix.Localization;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Zeigt einen Rückmelde-Bildanhang an und kann ihn speichern.</summary>
public partial class ImageViewerWindow : Window, IFeedbackWindow
{
	/// <summary>
	/// The empty defaults keep these fields non-null after the designer constructor.
	/// </summary>
	private readonly string _fileName = string.Empty;
	private readonly byte[] _data = Array.Empty<byte>();

	/// <summary>Designer-Konstruktor.</summary>
	public ImageViewerWindow()
	{
		InitializeComponent();
	}

	public ImageViewerWindow(string fileName, byte[] data) : this()
	{
		_fileName = fileName;
		_data = data;

		UiText.Apply(this);
		Title = fileName;

		// Bitmap erst in Closed freigeben.
		var bitmap = FeedbackImages.Load(data);
		Picture.Source = bitmap;
		// The null-conditional call allows Load to return no bitmap.
		Closed += (_, _) => bitmap?.Dispose();

		SaveButton.Click += async (_, _) => await SaveAsync();
		CloseButton.Click += (_, _) => Close();
	}

	public static Task ShowAsync(Window owner, string fileName, byte[] data)
	{
		return new ImageViewerWindow(fileName, data).ShowDialog(owner);
	}

	private async Task SaveAsync()
	{
		var ext = Path.GetExtension(_fileName);
		var fileTypes = new List<FilePickerFileType>();
		// A name without an extension offers only the catch-all filter. For "scan.png", the filter
		// pattern is "*.png" and DefaultExtension becomes "png".
		if (ext.Length > 0)
			fileTypes.Add(new FilePickerFileType(L.T("Bild (*{0})", ext)) { Patterns = new[] { "*" + ext } });
		fileTypes.Add(new FilePickerFileType(L.T("Alle Dateien")) { Patterns = new[] { "*" } });

		var file = await StorageProvider.SaveFilePickerAsync(new FilePickerSaveOptions
		{
			Title = L.T("Speichern unter"),
			SuggestedFileName = _fileName,
			DefaultExtension = ext.TrimStart('.'),
			FileTypeChoices = fileTypes
		});
		// Null means the picker was cancelled, so nothing is written.
		if (file is null) return;

		try
		{
			await using var stream = await file.OpenWriteAsync();
			// The raw attachment bytes are written, not the decoded bitmap.
			await stream.WriteAsync(_data);
		}
		catch (Exception exception) when (exception is System.IO.IOException or UnauthorizedAccessException)
		{
			// Only I/O and access errors reach this message. Other exceptions propagate.
			await Dialogs.InfoAsync(this, Title ?? string.Empty,
				L.T("Das Bild konnte nicht gespeichert werden: ") + exception.Message);
		}
	}
}
