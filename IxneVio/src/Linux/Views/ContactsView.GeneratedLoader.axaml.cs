using Avalonia.Controls;
using Avalonia.Interactivity;
using Avalonia.Markup.Xaml;
using WelnoTix.Localization;
using FluentIcons.Avalonia;
using FluentIcons.Common;
using System.CodeDom.Compiler;
using System.Runtime.CompilerServices;
using WelnoTix.MailClient.IxneVio.Core;
using WelnoTix.MailClient.IxneVio.Linux.Services;
using Avalonia.Threading;
using Avalonia.Media;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

public partial class ContactsView : UserControl, IModuleView
{
    private static readonly Avalonia.Input.DataFormat<string> DragFormat = Avalonia.Input.DataFormat.CreateInProcessFormat<string>("IxneVio.ContactIds");

    [GeneratedCodeAttribute("Avalonia.Generators.NameGenerator.InitializeComponentCodeGenerator", "12.1.3.0")]
    [System.Diagnostics.CodeAnalysis.ExcludeFromCodeCoverage]
    public void InitializeComponent(bool loadXaml = true)
    {
        if (loadXaml)
        {
            AvaloniaXamlLoader.Load(this);
        }

        var _scope = this.FindNameScope();
        this.NewContactButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("NewContactButton");
        this.NewGroupButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("NewGroupButton");
        this.OpenButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("OpenButton");
        this.DeleteButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("DeleteButton");
        this.MailButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("MailButton");
        this.MeetingButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("MeetingButton");
        this.MoveButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("MoveButton");
        this.CopyButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("CopyButton");
        this.CategorizeButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("CategorizeButton");
        this.CardsButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("CardsButton");
        this.ListButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("ListButton");
        this.FolderButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("FolderButton");
        this.ImportButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("ImportButton");
        this.ExportButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("ExportButton");
        this.QrCodeButton = _scope?.Find<WelnoTix.MailClient.IxneVio.Linux.Controls.RibbonButton>("QrCodeButton");
        this.FolderScope = _scope?.Find<Avalonia.Controls.ComboBox>("FolderScope");
        this.FolderList = _scope?.Find<Avalonia.Controls.TreeView>("FolderList");
        this.FolderMenu = _scope?.Find<Avalonia.Controls.ContextMenu>("FolderMenu");
        this.MenuNewFolder = _scope?.Find<Avalonia.Controls.MenuItem>("MenuNewFolder");
        this.MenuRenameFolder = _scope?.Find<Avalonia.Controls.MenuItem>("MenuRenameFolder");
        this.MenuDeleteFolder = _scope?.Find<Avalonia.Controls.MenuItem>("MenuDeleteFolder");
        this.MenuFolderSelected = _scope?.Find<Avalonia.Controls.MenuItem>("MenuFolderSelected");
        this.ListTitle = _scope?.Find<Avalonia.Controls.TextBlock>("ListTitle");
        this.AlphaBar = _scope?.Find<Avalonia.Controls.Primitives.UniformGrid>("AlphaBar");
        this.CardList = _scope?.Find<Avalonia.Controls.ListBox>("CardList");
        this.ListPanel = _scope?.Find<Avalonia.Controls.ScrollViewer>("ListPanel");
        this.ListHeader = _scope?.Find<Avalonia.Controls.Grid>("ListHeader");
        this.SortName = _scope?.Find<Avalonia.Controls.Button>("SortName");
        this.SortCompany = _scope?.Find<Avalonia.Controls.Button>("SortCompany");
        this.SortEmail = _scope?.Find<Avalonia.Controls.Button>("SortEmail");
        this.SortBusinessPhone = _scope?.Find<Avalonia.Controls.Button>("SortBusinessPhone");
        this.SortMobile = _scope?.Find<Avalonia.Controls.Button>("SortMobile");
        this.SortCategories = _scope?.Find<Avalonia.Controls.Button>("SortCategories");
        this.ContactList = _scope?.Find<Avalonia.Controls.ListBox>("ContactList");
        this.EmptyText = _scope?.Find<Avalonia.Controls.TextBlock>("EmptyText");
        this.CardEmpty = _scope?.Find<Avalonia.Controls.TextBlock>("CardEmpty");
        this.CardScroll = _scope?.Find<Avalonia.Controls.ScrollViewer>("CardScroll");
        this.CardAvatar = _scope?.Find<Avalonia.Controls.Shapes.Ellipse>("CardAvatar");
        this.CardInitials = _scope?.Find<Avalonia.Controls.TextBlock>("CardInitials");
        this.CardPhoto = _scope?.Find<Avalonia.Controls.Shapes.Ellipse>("CardPhoto");
        this.CardName = _scope?.Find<Avalonia.Controls.SelectableTextBlock>("CardName");
        this.CardJob = _scope?.Find<Avalonia.Controls.SelectableTextBlock>("CardJob");
        this.CardCompany = _scope?.Find<Avalonia.Controls.SelectableTextBlock>("CardCompany");
        this.CardCategories = _scope?.Find<Avalonia.Controls.WrapPanel>("CardCategories");
        this.CardDetails = _scope?.Find<Avalonia.Controls.StackPanel>("CardDetails");
    }
}
