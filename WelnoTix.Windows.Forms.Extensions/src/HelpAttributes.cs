namespace WelnoTix.Windows.Forms.Extensions;

/// <summary>
/// Das Control ist ein eigener Hilfebereich: seine Felder bekommen Themen unter seinem Namen.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class HelpContainerAttribute : Attribute
{
}

/// <summary>
/// Das Control gilt in der Hilfe als Ganzes: seine inneren Controls bekommen keine eigenen Themen.
/// </summary>
[AttributeUsage(AttributeTargets.Class, Inherited = true)]
public sealed class HelpAsWholeAttribute : Attribute
{
}
