using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Layout;
using WelnoTix.Localization;
using WelnoTix.MailClient.IxneVio.Core;
using FluentIcons.Common;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ContactsView : UserControl, IModuleView
{

}
