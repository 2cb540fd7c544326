using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Core;
using WelnoTix.MailClient.IxneVio.Core.Views;
using WelnoTix.MailClient.IxneVio.GlobalResources;
using WelnoTix.MailClient.IxneVio.Graphics;
using WelnoTix.MailClient.IxneVio.ViewModels;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ContactsView : UserControl, IModuleView
{

}
