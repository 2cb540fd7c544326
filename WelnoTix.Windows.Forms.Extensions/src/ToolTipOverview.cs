/*
 * Shows every tooltip text of a form at once while the user presses a configured shortcut, and
 * removes the tooltips again on Escape, on a repeat press, or when the form deactivates, closes or
 * times out. PreFilterMessage looks at key-down messages, FindTargetForm resolves the outer form,
 * and Show gathers ToolTip components by reflection and walks the control tree through Visit.
 * Visit clips each control against the screen area its ancestors leave visible and creates a
 * separate popup per text through ShowTip. The shown list, shownForm and timer are shared state
 * that only Hide tears down, so Hide runs before any new Show.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using System.Windows.Forms.Layout;
using Timer = System.Windows.Forms.Timer;

namespace WelnoTix.Windows.Forms.Extensions;

internal sealed class ToolTipOverview : IMessageFilter
{
    private const int WM_KEYDOWN = 0x0100;
    private const int WM_SYSKEYDOWN = 0x0104;

    /// <summary>
    /// The field has no initializer, so it starts null on each thread, and each UI thread installs
    /// its own filter.
    /// </summary>
    [ThreadStatic]
    private static ToolTipOverview? _instance;
    private Timer? timer;
    /// <summary>
    /// Holds the ToolTips created by ShowTip. This class owns them, and Hide disposes them.
    /// </summary>
    private readonly List<ToolTip> shown = [];
    private Form? shownForm;

    /// <summary>
    /// 安装
    /// </summary>
    internal static void Install()
    {
        // A second call on the same thread returns here, so the filter is never added twice.
        if (_instance != null)
        {
            return;
        }

        _instance = new ToolTipOverview();
        Application.AddMessageFilter(_instance);
    }

    #region IMessageFilter

    /// <summary>
    /// 消息处理过滤器
    /// </summary>
    /// <param name="m">消息</param>
    /// <returns>是否拦截消息</returns>
    public bool PreFilterMessage(ref Message m)
    {
        // 只处理按键消息
        if (m.Msg != WM_KEYDOWN && m.Msg != WM_SYSKEYDOWN)
        {
            return false;
        }

        // The virtual-key code sits in the low word of WParam. Narrowing through long avoids the
        // overflow that converting a large 64-bit IntPtr straight to int can throw.
        Keys key = (Keys)((int)(long)m.WParam & 0xFFFF);
        if (key == Keys.Escape && shown.Count > 0)
        {
            // 按下ESC键的情况下，隐藏所有的提示信息
            Hide();
            // Returning false lets the focused control still receive Escape.
            return false;
        }

        // 只要按下指定的快捷键，显示所有的ToolTip提示
        Keys keys = WinFormExtender.ShowAllToolTipsKeys;

        // 指定显示提示快捷键，而且修饰键也要匹配
        if (keys == Keys.None || (int)key != ((int)keys & 0xFFFF) || (int)Control.ModifierKeys != ((int)keys & ~0xFFFF))
        {
            // Keys keeps the key code in the low 16 bits and the modifiers in the high bits. For
            // Control|F1, the key must be F1 and the held modifiers must be exactly Control, so
            // Ctrl+Shift+F1 does not match.
            return false;
        }

        // 获取消息所属的窗体
        Form? form = FindTargetForm(m.HWnd);
        if (form == null)
        {
            return false;
        }

        if (shown.Count > 0)
        {
            // Pressing the shortcut again on the same form hides the tips, while pressing it on
            // another form moves them there. Returning true swallows the key so no control acts on
            // it.
            bool hide = ReferenceEquals(shownForm, form);
            Hide();
            if (hide)
            {
                return true;
            }
        }

        Show(form);
        return true;
    }

    #endregion

    /// <summary>
    /// 根据窗口句柄查找顶级窗体
    /// </summary>
    /// <param name="hWnd">窗口句柄</param>
    /// <returns>顶级窗体</returns>
    private static Form? FindTargetForm(IntPtr hWnd)
    {
        // FindForm can return a form embedded inside another control rather than a window of its
        // own.
        Form? form = Control.FromChildHandle(hWnd)?.FindForm();
        // Climbs out of embedded non-top-level forms to the form that contains them, but stops at
        // an MDI child.
        while (form != null && !form.TopLevel && !form.IsMdiChild)
        {
            Form? owner = form.Parent?.FindForm();
            if (owner == null)
            {
                break;
            }
            form = owner;
        }

        return form == null || form.IsDisposed ? null : form;
    }

    private void Show(Form form)
    {
        // 收集所有的ToolTip准备处理，过滤掉重复的
        HashSet<ToolTip> toolTips = [];
        // Starts with the form's own ToolTips. Visit adds those of nested containers, and each
        // addition applies to every control visited after it.
        CollectToolTips(form, toolTips);

        // 遍历所有控件，显示ToolTip提示
        Visit(form, form, toolTips, form.RectangleToScreen(form.ClientRectangle));

        // When no text was found, no handlers or timer are attached.
        if (shown.Count == 0)
        {
            return;
        }

        shownForm = form;
        form.Deactivate += ShownForm_Hide;
        form.FormClosed += ShownForm_Hide;

        timer = new Timer();
        // Durations under 500 ms are raised, so 200 becomes 500 and 3000 stays 3000.
        timer.Interval = Math.Max(500, WinFormExtender.ShowAllToolTipsDuration);
        timer.Tick += ShownForm_Hide;
        timer.Start();
    }

    #region 定时关闭

    /// <summary>
    /// 关闭提示
    /// </summary>
    /// <param name="sender">事件句柄</param>
    /// <param name="e">事件参数</param>
    private void ShownForm_Hide(object? sender, EventArgs e)
    {
        Hide();
    }

    /// <summary>
    /// 隐藏所有ToolTip提示
    /// </summary>
    private void Hide()
    {
        if (timer != null)
        {
            // 停止计时器
            timer.Stop();
            timer.Dispose();
            timer = null;
        }

        // Unsubscribing keeps a later Deactivate or FormClosed of this form from calling Hide
        // again.
        if (shownForm != null)
        {
            // 取消订阅事件，因为当前窗体马上要隐藏了
            shownForm.Deactivate -= ShownForm_Hide;
            shownForm.FormClosed -= ShownForm_Hide;
            shownForm = null;
        }

        foreach (ToolTip tip in shown)
        {
            // 销毁所有显示中的提示
            tip.Dispose();
        }

        // Calling Hide with nothing shown leaves every field unchanged.
        shown.Clear();
    }

    #endregion

    #region 显示 ToolTip

    /// <summary>
    /// 遍历所有控件，显示ToolTip提示
    /// </summary>
    /// <param name="control">控件</param>
    /// <param name="form">宿主窗体</param>
    /// <param name="toolTips">关联的ToolTip</param>
    /// <param name="visible">可见区域</param>
    private void Visit(Control control, Form form, HashSet<ToolTip> toolTips, Rectangle visible)
    {
        // 窗体自身无需显示提示
        if (control != form)
        {
            // A hidden or disposed control skips its whole subtree.
            if (!control.Visible || control.IsDisposed)
            {
                return;
            }

            // 在屏幕坐标系计算控件的边界，判断与可见区域是否相交
            Rectangle bounds = control.Parent?.RectangleToScreen(control.Bounds) ?? control.Bounds;
            if (!bounds.IntersectsWith(visible))
            {
                // 跳过没有重叠区域的控件
                return;
            }

            // 容器控件可能有独立的 ToolTip 提示组件
            if (control is ContainerControl)
            {
                CollectToolTips(control, toolTips);
            }

            // 只要获取第一个控件提示文本即可
            string? text = toolTips
                .Select(t => t.GetToolTip(control))
                .FirstOrDefault(t => !string.IsNullOrEmpty(t));

            if (!string.IsNullOrEmpty(text))
            {
                // Offset 0,0 places the popup at the top-left of the control's client area.
                ShowTip(control, text, 0, 0);
            }

            // 缩小控件可见区域
            visible = Rectangle.Intersect(visible, control.RectangleToScreen(control.ClientRectangle));
            if (visible.IsEmpty)
            {
                // 其他子控件必定都是不可见的 ..
                return;
            }
        }

        // 显示 ToolStripItem 控件的提示
        if (control is ToolStrip toolStrip)
        {
            // 使用自身的批量处理方法，只作用于可见的子菜单项，计算方式与其他控件不同
            ShowToolStripTips(toolStrip);
            // A ToolStrip's child controls are not visited.
            return;
        }
        else if (control is TabControl tabControl && tabControl.ShowToolTips)
        {
            // 显示TabControl选项卡的提示
            for (int index = 0; index < tabControl.TabPages.Count; index++)
            {
                string? text = tabControl.TabPages[index].ToolTipText;
                if (!string.IsNullOrEmpty(text))
                {
                    // GetTabRect gives the tab header in TabControl client coordinates, and the
                    // walk then goes on into the pages.
                    Rectangle bounds = tabControl.GetTabRect(index);
                    ShowTip(tabControl, text, bounds.Left, bounds.Top);
                }
            }
        }

        // Only the active MDI child is visited, with its own ToolTips and its client area clipped
        // by the MDI area; it is passed as the form so it gets no tip itself.
        if (control is MdiClient)
        {
            // 激活的MDI子窗体
            Form? active = form.ActiveMdiChild;
            if (active == null)
            {
                return;
            }

            CollectToolTips(active, toolTips);
            Visit(active, active, toolTips, Rectangle.Intersect(visible, active.RectangleToScreen(active.ClientRectangle)));
            return;
        }

        foreach (Control child in control.Controls)
        {
            Visit(child, form, toolTips, visible);
        }
    }

    /// <summary>
    /// ToolStrip自身对象批量处理
    /// </summary>
    /// <param name="toolStrip">菜单栏</param>
    private void ShowToolStripTips(ToolStrip toolStrip)
    {
        if (!toolStrip.ShowItemToolTips)
        {
            return;
        }
        foreach (ToolStripItem toolStripItem in toolStrip.Items)
        {
            // 只处理可见且有提示文本的子菜单项
            if (!toolStripItem.Available || toolStripItem.IsOnOverflow || string.IsNullOrEmpty(toolStripItem.ToolTipText))
            {
                continue;
            }

            // 显示提示；定位到菜单项的左下角
            ShowTip(toolStrip, toolStripItem.ToolTipText, toolStripItem.Bounds.Left, toolStripItem.Bounds.Bottom);
        }
    }

    /// <summary>
    /// 显示提示
    /// </summary>
    /// <param name="control">控件</param>
    /// <param name="text">提示文本</param>
    /// <param name="x">横坐标</param>
    /// <param name="y">纵坐标</param>
    private void ShowTip(Control control, string text, int x, int y)
    {
        // ToolTip.Show positions the popup relative to the control's window, which needs a handle.
        if (!control.IsHandleCreated)
        {
            // 保证控件句柄必须是已经创建的
            return;
        }

        // A new ToolTip for each text lets all popups stay on screen together without touching the
        // form's own components.
        ToolTip tip = new ToolTip();
        tip.ShowAlways = true;
        tip.UseAnimation = false;
        tip.UseFading = false;
        shown.Add(tip);

        tip.Show(text, control, x, y);
    }

    #endregion

    /// <summary>
    /// 找到控件成员中隶属于自身的ToolTip对象
    /// </summary>
    /// <param name="owner">容器控件</param>
    /// <param name="toolTips">收集到的ToolTip对象</param>
    private static void CollectToolTips(Control owner, HashSet<ToolTip> toolTips)
    {
        // ToolTip可能定义在基类中，因此需要沿着继承关系向上查找
        for (Type? type = owner.GetType(); type != null && type != typeof(ContainerControl); type = type.BaseType)
        {
            foreach (FieldInfo field in type.GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
            {
                // 只从提示组件和组件容器收集
                if (!typeof(ToolTip).IsAssignableFrom(field.FieldType) && !typeof(System.ComponentModel.IContainer).IsAssignableFrom(field.FieldType))
                {
                    continue;
                }

                // Null field values match neither pattern, and the set drops a ToolTip found both
                // in a field and in a container.
                object? value = field.GetValue(owner);
                if (value is ToolTip tip)
                {
                    toolTips.Add(tip);
                }
                else if (value is System.ComponentModel.IContainer container)
                {
                    foreach (ToolTip t in container.Components.OfType<ToolTip>())
                    {
                        toolTips.Add(t);
                    }
                }
            }
        }
    }
}
