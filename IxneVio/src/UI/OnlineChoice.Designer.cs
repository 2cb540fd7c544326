using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Model;
using WelnoTix.MailClient.IxneVio.Services;

namespace WelnoTix.MailClient.IxneVio.UI;

public sealed record OnlineChoice(OnlineMeetingProvider Provider, string Text)
{
    public override string ToString() => Text;

    public static List<OnlineChoice> All()
    {
        var choices = new List<OnlineChoice> { new(OnlineMeetingProvider.None, L.T("Vor Ort")) };

        foreach (OnlineMeetingProvider provider in Enum.GetValues<OnlineMeetingProvider>())
        {
            if (provider != OnlineMeetingProvider.None)
                choices.Add(new OnlineChoice(provider, OnlineMeetings.ChoiceText(provider)));
        }

        return choices;
    }

    public static OnlineChoice Find(List<OnlineChoice> choices, string? platformName)
        => choices.FirstOrDefault(c => c.Provider == OnlineMeetings.FromName(platformName ?? string.Empty)) ?? choices[0];
}
