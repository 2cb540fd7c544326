using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace WelnoTix.MailClient.IxneVio.Linux.Views;

/// <summary>Change notification for the classes the tree and list are built from.</summary>
public abstract class Observable : INotifyPropertyChanged
{
  public event PropertyChangedEventHandler? PropertyChanged;

  /// <summary>Stores a value, raising only on an actual change.</summary>
  protected void Set<TValue>(ref TValue field, TValue value,
                             [CallerMemberName] string? name = null)
  {
    // Uses the type's default equality, so storing an equal value raises nothing.
    if (EqualityComparer<TValue>.Default.Equals(field, value)) return;
    field = value;
    // The name comes from CallerMemberName, so Set must be called from inside the property's own
    // setter.
    PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
  }

  /// <summary>Raises for a derived property that moved with the value it reports.</summary>
  protected void Raise(string name)
    => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
}
