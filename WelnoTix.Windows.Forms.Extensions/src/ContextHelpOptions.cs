/*
 * Holds the context help settings: a help path, an admin flag, and an optional factory that
 * supplies a stream for updating the help database. FromResource builds that factory from an
 * assembly's embedded resource.
 */
using System;
using System.IO;
using System.Reflection;
using System.Windows.Forms;
using Microsoft.Data.Sqlite;
using Microsoft.Extensions.DependencyInjection;

namespace WelnoTix.Windows.Forms.Extensions;

/// <summary>
/// 上下文帮助配置选项。
/// </summary>
public sealed class ContextHelpOptions
{
    public const string EmbeddedResourceName = "WelnoTix.Help.db";

    /// <summary>
    /// 网络或本地帮助路径。
    /// </summary>
    public string? HelpDirectory { get; set; }

    /// <summary>
    /// 是否应用管理员帮助源。
    /// </summary>
    public bool IsAdmin { get; set; }

    /// <summary>
    /// 可选的帮助数据库更新来源。
    /// </summary>
    public Func<Stream?>? UpdateSource { get; set; }

    /// <summary>
    /// 创建基于指定程序集内嵌资源的更新来源。
    /// </summary>
    public static Func<Stream?> FromResource(Assembly assembly, string resourceName)
    {
        // Arguments are checked here, when the factory is built, so bad input fails early rather
        // than when the factory is first invoked.
        ArgumentNullException.ThrowIfNull(assembly);
        ArgumentException.ThrowIfNullOrEmpty(resourceName);
        // Each call opens a new stream, which the caller must dispose. It yields null if the
        // assembly has no resource by that name.
        return () => assembly.GetManifestResourceStream(resourceName);
    }
}
