using Avalonia.Controls;
using Avalonia.Input;
using Avalonia.Interactivity;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Modal dialog with arbitrary buttons; returns the button index, or -1 when it is closed without a button.</summary>
public partial class DialogWindow : Window
{
    /// <summary>
    /// The other constructor chains here so the named controls exist before it fills them.
    /// </summary>
    public DialogWindow()
    {
        InitializeComponent();
    }

    /// <param name="text">Prefilled content of the input box.</param>
    /// <param name="password">Masks the input box.</param>
    public DialogWindow(string title, string message, IReadOnlyList<string> buttons, bool input = false, bool password = false, string? text = null) : this()
    {
        Title = title;
        MessageText.Text = message;
        if (input)
        {
            InputBox.IsVisible = true;
            InputBox.Text = text ?? string.Empty;
            if (password)
                InputBox.PasswordChar = '●';
            // Enter during input activates the first button.
            InputBox.KeyDown += (_, e) =>
            {
                // Enter returns 0, the same result as the first button, whatever the box contains.
                if (e.Key == Key.Enter)
                    Close(0);
            };
            Opened += (_, _) => InputBox.Focus();
        }
        for (var index = 0; index < buttons.Count; index++)
        {
            // A copy per iteration, because the lambda would otherwise capture the shared loop
            // variable.
            var result = index;
            var button = new Button
            {
                Content = buttons[index],
                MinWidth = 90,
                IsDefault = index == 0,
                IsCancel = index == buttons.Count - 1 && buttons.Count > 1
            };
            button.Click += (_, _) => Close(result);
            ButtonPanel.Children.Add(button);
        }
    }

    public string InputText => InputBox.Text ?? string.Empty;

    /// <summary>
    /// The index of the pressed button. Closed by its window frame (or Alt+F4), the dialog has no result, which
    /// Avalonia would hand over as 0, the first button; it gives -1 instead, which the callers take as cancel.
    /// </summary>
    public new async Task<TResult> ShowDialog<TResult>(Window owner) =>
        (TResult)(await base.ShowDialog<object?>(owner) ?? -1);
}
