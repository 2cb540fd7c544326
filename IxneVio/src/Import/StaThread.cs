namespace WelnoTix.MailClient.IxneVio.Import;

/// <summary>
/// Runs work on a dedicated STA thread and returns its result. Needed for Outlook
/// COM automation and for the QuickPart/OFT importers that go through Word.
/// </summary>
internal static class StaThread
{
    public static Task<T> RunAsync<T>(Func<T> work)
    {
        // Continuations run asynchronously so an awaiting caller does not continue on this STA
        // thread.
        var tcs = new TaskCompletionSource<T>(TaskCreationOptions.RunContinuationsAsynchronously);
        var thread = new Thread(() =>
        {
            try { tcs.SetResult(work()); } catch (Exception ex) { tcs.SetException(ex); }
        })
        {
            // A background thread does not keep the process alive if the app closes during an
            // import.
            IsBackground = true,
            Name = "IxneVio Outlook-Import"
        };
        // The apartment must be set before Start; it cannot be changed afterwards.
        thread.SetApartmentState(ApartmentState.STA);
        thread.Start();
        return tcs.Task;
    }
}
