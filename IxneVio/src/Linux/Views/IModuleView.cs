using System.Threading.Tasks;
using Avalonia.Controls;
using WelnoTix.MailClient.IxneVio.Session;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>The view a bound module hosts: it owns the session's stores and transfer, fills itself
/// in with them, and records what the first run chose. Reusable by every program.</summary>
public interface IModuleView
{
	/// <summary>Attach to an opened session: stores, transfer, and the first-run choice.</summary>
	Task AttachAsync(ProfileSession session, Window owner);

	/// <summary>Run the module's in-place search over the text typed into the wizard's toolbar box
	/// (per the fields chosen behind its button), showing the first match.</summary>
	void Search(string text);

	/// <summary>The module's current search status — not found, or result of match — for the toolbar.</summary>
	string Status { get; }

	/// <summary>Create a new item of whatever this module manages — a booking, a contact, a product, —
	/// filling the workspace in as for opening one. The toolbar's + New.</summary>
	void NewItem();

	/// <summary>Names of the module's searchable fields (Help's Find search), one per bit in
	/// <see cref="SearchFields"/>. Empty when the module offers none.</summary>
	string[] SearchFieldNames { get; }

	/// <summary>The module's currently-searched fields, as bits over <see cref="SearchFieldNames"/>
	/// — how the wizard restores the last search's fields when it reopens the box. Zero: nothing.</summary>
	int SearchFields { get; }

	/// <summary>Tick exactly these fields — the wizard's Help guide picking fields for the user.</summary>
	void SetSearchFields(int fields);
}
