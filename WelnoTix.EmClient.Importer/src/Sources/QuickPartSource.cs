using System.Runtime.InteropServices;

using WelnoTix.EmClient.Importer.Conversion;
using WelnoTix.EmClient.Importer.Model;

namespace WelnoTix.EmClient.Importer.Sources;

/// <summary>
/// Liest die Schnellbausteine (Building Blocks) einer gespeicherten Word-Vorlage
/// - in der Praxis NormalEmail.dotm - _ohne_ die Vorlage oder ein angemeldetes
/// Outlook zu veraendern.
///
/// Die Datei wird in ein Arbeitsverzeichnis kopiert und dort mit Word geoeffnet.
/// Jeder Baustein wird in ein kleines HTML-Dokument eingefuegt ("gefiltertes HTML",
/// damit der Rumpf allein bleibt) und von dort wie eine HTML-Signatur eingelesen.
///
/// Voraussetzung: Microsoft Word muss installiert sein.
/// </summary>
public sealed class QuickPartSource : IDisposable
{
	/// <summary>
	/// Word's numeric format code for filtered HTML, which saves the body without Office-specific
	/// markup so it can be read like an HTML signature.
	/// </summary>
	private const int WdFormatFilteredHtml = 10;
	private const int WdDoNotSaveChanges = 0;
	private const int WdAlertsNone = 0;

	private object? _word;
	private object? _anker;
	private bool _startedWord;
	private object? _previousAlerts;
	private string? _workingCopy;
	private readonly string _tempRoot;

	public QuickPartSource()
	{
		_tempRoot = Path.Combine(Path.GetTempPath(), "WelnoTix.EmClient.Importer", Guid.NewGuid().ToString("N"));
	}

	/// <summary>
	/// Pfad der vom Client gespeicherten Standardvorlage.
	/// </summary>
	public static string DefaultTemplatePath => OutlookPfade.NormalEmailTemplate;

	/// <summary>
	/// Gibt an, ob eine Vorlage gespeichert ist.
	/// </summary>
	public static bool TemplateExists => File.Exists(DefaultTemplatePath);

	/// <summary>
	/// Gibt an, ob Word installiert ist.
	/// </summary>
	public static bool IsWordAvailable => Type.GetTypeFromProgID("Word.Application") is not null;

	/// <summary>
	/// Liest die Schnellbausteine aus der angegebenen Vorlage.
	/// </summary>
	/// <param name="templatePath">
	/// Pfad der Vorlage, standardmaessig die Standardvorlage (NormalEmail.dotm).
	/// </param>
	public IEnumerable<ImportItem> Scan(string? templatePath = null, IProgress<string>? progress = null)
	{
		templatePath ??= DefaultTemplatePath;
		if (!File.Exists(templatePath))
		{
			yield break;
		}

		Directory.CreateDirectory(_tempRoot);
		_workingCopy = Path.Combine(_tempRoot, "NormalEmail.dotm");
		File.Copy(templatePath, _workingCopy, true);

		StartWord();
		OpenTemplate(_workingCopy);

		// Blocks are collected up front as index triples so each one can be looked up again later,
		// because the COM collections are walked by 1-based position.
		List<BlockRef> blocks = EnumerateBlockNames(Template);
		HashSet<string> seen = new(StringComparer.CurrentCultureIgnoreCase);

		foreach (BlockRef block in blocks)
		{
			progress?.Report($"Schnellbaustein: {block.Name}");

			string name = block.Name;
			// Names are compared case-insensitively in the current culture. A second block with
			// the same name gets its category appended, and if that name is also taken the block
			// is skipped without being reported as an item.
			if (!seen.Add(name))
			{
				name = $"{block.Name} ({block.Category})";
				if (!seen.Add(name))
				{
					continue;
				}
			}

			ImportItem item = new()
			{
				Name = name,
				Kind = ItemKind.Snippet,
				SourceLabel = $"NormalEmail.dotm / {block.Gallery} / {block.Category}"
			};

			// A failing block only sets Error on its own item, so one bad block does not stop the
			// rest of the scan.
			try
			{
				ConversionResult result = ExportBlock(block);
				item.Body = result.Body;
				item.Styles = result.Styles;
				item.ImageCount = result.ImageCount;
				if (item.Body.Length == 0)
				{
					item.Error = "Baustein ist leer";
				}
			}
			catch (Exception ex)
			{
				item.Error = ex.Message;
			}

			yield return item;
		}
	}

	/// <summary>
	/// Ermittelt alle Bausteine der Vorlage ueber Galerie, Kategorie und Position.
	/// </summary>
	private static List<BlockRef> EnumerateBlockNames(object template)
	{
		List<BlockRef> refs = new();
		dynamic types = ((dynamic)template).BuildingBlockTypes;
		for (int t = 1; t <= (int)types.Count; t++)
		{
			dynamic type = types.Item(t);
			string typeName;
			// If reading a gallery's name fails, "?" is used and its categories are still walked.
			// A block whose name cannot be read is left out entirely.
			try { typeName = (string)type.Name; } catch (COMException) { typeName = "?"; }

			dynamic cats = type.Categories;
			for (int c = 1; c <= (int)cats.Count; c++)
			{
				dynamic cat = cats.Item(c);
				string catName = (string)cat.Name;

				dynamic blocks = cat.BuildingBlocks;
				for (int b = 1; b <= (int)blocks.Count; b++)
				{
					string name;
					try { name = (string)blocks.Item(b).Name; } catch (COMException) { continue; }
					refs.Add(new BlockRef(t, c, b, name, catName, typeName));
				}
			}
		}

		return refs;
	}

	private ConversionResult ExportBlock(BlockRef block)
	{
		string folder = Path.Combine(_tempRoot, $"bb{block.TypeIndex}_{block.CategoryIndex}_{block.BlockIndex}");
		Directory.CreateDirectory(folder);
		string htmlPath = Path.Combine(folder, "block.htm");

		// Each block goes into a fresh throwaway document based on the working copy, so inserted
		// content never lands in the anchor document.
		dynamic doc = ((dynamic)_word!).Documents.Add(_workingCopy, false, 0, false);
		try
		{
			// Because the block is found again by its type, category and block index, the template
			// must stay open and unchanged between enumeration and export.
			dynamic bb = Template.BuildingBlockTypes.Item(block.TypeIndex).Categories.Item(block.CategoryIndex).BuildingBlocks.Item(block.BlockIndex);
			bb.Insert(doc.Content, true);
			doc.SaveAs2(htmlPath, WdFormatFilteredHtml);
		}
		finally
		{
			// The document is always closed without saving, even if inserting or saving fails.
			try { doc.Close(WdDoNotSaveChanges); } catch (COMException) { }
		}

		try
		{
			return WordHtmlConverter.ConvertFile(htmlPath);
		}
		finally
		{
			// The per-block folder is removed once converted, and an IOException during removal is
			// ignored.
			try { Directory.Delete(folder, true); } catch (IOException) { }
		}
	}

	private void StartWord()
	{
		if (_word is not null)
		{
			return;
		}

		Type wordType = Type.GetTypeFromProgID("Word.Application")
			?? throw new InvalidOperationException("Microsoft Word ist nicht installiert.");

		// WINWORD process ids are compared before and after starting, to tell whether this call
		// launched Word or attached to a running instance.
		HashSet<int> before = System.Diagnostics.Process.GetProcessesByName("WINWORD")
			.Select(p => p.Id).ToHashSet();

		_word = Activator.CreateInstance(wordType)
			?? throw new InvalidOperationException("Word konnte nicht gestartet werden.");

		_startedWord = System.Diagnostics.Process.GetProcessesByName("WINWORD").Any(p => !before.Contains(p.Id));

		// Warnungen waehrend des Oeffnens unterdrücken.
		try
		{
			dynamic word = _word;
			_previousAlerts = word.DisplayAlerts;
			word.DisplayAlerts = WdAlertsNone;
		}
		catch (COMException)
		{
		}
	}

	private void OpenTemplate(string path)
	{
		// A failure here is ignored; building blocks are then read only from the template the
		// document is attached to.
		try
		{
			((dynamic)_word!).Templates.LoadBuildingBlocks();
		}
		catch (COMException)
		{
		}

		dynamic doc = ((dynamic)_word!).Documents.Add(path, false, 0, false);
		// The anchor document keeps the template open; Template always resolves through its
		// AttachedTemplate.
		_anker = doc;
	}

	private dynamic Template => ((dynamic)_anker!).AttachedTemplate;

	public void Dispose()
	{
		if (_anker is not null)
		{
			try { ((dynamic)_anker).Close(WdDoNotSaveChanges); } catch (COMException) { }
			try { Marshal.FinalReleaseComObject(_anker); } catch (ArgumentException) { }
			_anker = null;
		}

		if (_word is not null)
		{
			try
			{
				if (_previousAlerts is not null)
				{
					((dynamic)_word).DisplayAlerts = _previousAlerts;
				}
				// Word is quit only if this instance started it, so a Word window the user already
				// had open stays running.
				if (_startedWord)
				{
					((dynamic)_word).Quit(WdDoNotSaveChanges);
				}
			}
			catch (COMException)
			{
			}
			try { Marshal.FinalReleaseComObject(_word); } catch (ArgumentException) { }
			_word = null;
		}

		try
		{
			if (Directory.Exists(_tempRoot))
			{
				Directory.Delete(_tempRoot, true);
			}
		}
		catch (IOException)
		{
		}
	}

	private readonly record struct BlockRef(int TypeIndex, int CategoryIndex, int BlockIndex, string Name, string Category, string Gallery);
}
