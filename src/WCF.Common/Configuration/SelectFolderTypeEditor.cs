/*
 * Lets a property grid edit a string path through a modal folder-picker dialog opened from a
 * button beside the value.
 */
using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace Allabex.WCF.Common.Configuration
{
    /// <summary>
    /// Редактор свойства-каталога: выбор каталога в FolderBrowserDialog
    /// </summary>
    public class SelectFolderTypeEditor : UITypeEditor
    {
        /// <summary>
        /// Редактор открывается отдельным окном
        /// </summary>
        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }

        /// <summary>
        /// Выбор каталога
        /// </summary>
        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = value as string;
                // Cancelling returns the original value, so the property keeps its old path, and a
                // non-string value opens the dialog with no folder preset.
                return dialog.ShowDialog() == DialogResult.OK ? dialog.SelectedPath : value;
            }
        }
    }
}
