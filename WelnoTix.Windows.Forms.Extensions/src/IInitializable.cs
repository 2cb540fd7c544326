/*
 * A one-method contract that any class can implement.
 */
namespace WelnoTix.Windows.Forms.Extensions
{
    /// <summary>
    /// 具有初始化控件的功能
    /// </summary>
    public interface IInitializable
    {
        /// <summary>
        /// It takes no arguments and returns nothing, so all its effects are side effects.
        /// </summary>
        void InitializeControls();
    }
}
