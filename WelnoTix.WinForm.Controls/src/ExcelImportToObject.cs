/*
 * Internal class holding a component container field and an empty InitializeComponent method.
 */
namespace WelnoTix.WinForm.Controls
{
    internal class ExcelImportToObject
    {
        private System.ComponentModel.IContainer components;
        private void InitializeComponent()
        {
        }
    }
}
