// Stand-in for the feedback client's configuration namespace (WelnoTix.Feedback.Client.Configuration), which the
// front end imports; FeedbackClientOptions stands in WelnoTix.Feedback.Client.
namespace WelnoTix.Feedback.Client.Configuration { internal static class NamespaceMarker { } }
