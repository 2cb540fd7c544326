/*
 * Stores the meeting proposals as one shared setting under a fixed key; UpdateAsync serializes
 * load, change and save through a static gate so concurrent updates don't overwrite each other.
 */
using System.Threading;
using WelnoTix.MailClient.IxneVio.Storage;

namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>
/// Speicherung der Besprechungsvorschläge als eine gemeinsame Einstellung.
/// </summary>
public sealed class MeetingProposalList
{
	/// <summary>
	/// Capacity one: only one UpdateAsync runs its load-change-save sequence at a time.
	/// </summary>
	static readonly SemaphoreSlim Gate = new SemaphoreSlim(1, 1);

	public List<MeetingProposal> Items { get; set; } = new List<MeetingProposal>();

	public static Task<MeetingProposalList?> LoadAsync(IMailStore store) => store.GetSettingAsync<MeetingProposalList>("meeting.proposals");

	public Task SaveAsync(IMailStore store) => store.SetSettingAsync("meeting.proposals", this);

	public static async Task UpdateAsync(IMailStore store, Action<MeetingProposalList> change)
	{
		await Gate.WaitAsync().ConfigureAwait(false);

		try
		{
			// A missing setting loads as an empty list.
			MeetingProposalList list = (await LoadAsync(store).ConfigureAwait(false))!;
			change(list);
			await list.SaveAsync(store).ConfigureAwait(false);
		}
		finally
		{
			// Released in finally so a throwing change or store call does not block later updates.
			Gate.Release();
		}
	}
}
