namespace WelnoTix.MailClient.IxneVio.Linux;

/// <summary>A window of the feedback function itself: it is never the context a feedback report is sent from.</summary>
public interface IFeedbackWindow
{
}
