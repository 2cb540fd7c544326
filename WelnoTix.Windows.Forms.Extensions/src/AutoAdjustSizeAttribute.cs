using System;
using System.Windows.Forms;

namespace WelnoTix.Windows.Forms.Extensions
{
    /// <summary>
    /// 自动根据系统语言、DPI 调整界面
    /// </summary>
    [AttributeUsage(AttributeTargets.Class, Inherited = true)]
    public class AutoAdjustSizeAttribute : Attribute
    {

    }
}
