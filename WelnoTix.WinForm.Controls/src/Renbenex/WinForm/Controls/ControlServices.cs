/*
 * Holds one static, settable IServiceProvider that any code can read or replace.
 */
using System;

namespace Renbenex.WinForm.Controls
{
    public static class ControlServices
    {
        public static IServiceProvider Provider { get; set; }
    }
}
