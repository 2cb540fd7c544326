namespace WelnoTix.MailClient.IxneVio.Services;

/// <summary>A view that names the context a feedback report is sent from.</summary>
public interface IFeedbackContext
{
	/// <summary>The context for a feedback report.</summary>
	string FeedbackContext { get; }
}
