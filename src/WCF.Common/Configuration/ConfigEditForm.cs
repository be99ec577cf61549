/*
 * Shows a settings object in a categorized property grid with OK and Cancel buttons that set the
 * dialog result, so ShowDialog returns OK or Cancel.
 */
using System.Drawing;
using System.Windows.Forms;

namespace Allabex.WCF.Common.Configuration
{
    /// <summary>
    /// Окно редактирования настроек
    /// </summary>
    public class ConfigEditForm : Form
    {
        private readonly PropertyGrid m_PropertyGrid;

        /// <summary>
        /// Конструктор
        /// </summary>
        public ConfigEditForm()
        {
            m_PropertyGrid = new PropertyGrid() { Dock = DockStyle.Fill, PropertySort = PropertySort.Categorized, ToolbarVisible = false };
            Button okButton = new Button() { Text = "OK", DialogResult = DialogResult.OK };
            Button cancelButton = new Button() { Text = "Отмена", DialogResult = DialogResult.Cancel };
            // Right-to-left flow puts Cancel, added first, at the right edge and OK to its left.
            FlowLayoutPanel buttonPanel = new FlowLayoutPanel() { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, AutoSize = true };
            buttonPanel.Controls.Add(cancelButton);
            buttonPanel.Controls.Add(okButton);

            // The grid is added before the bottom-docked panel, so it fills the space the panel
            // leaves.
            Controls.Add(m_PropertyGrid);
            Controls.Add(buttonPanel);
            AcceptButton = okButton;
            CancelButton = cancelButton;
            Size = new Size(520, 400);
            StartPosition = FormStartPosition.CenterScreen;
        }

        /// <summary>
        /// Редактируемые настройки
        /// </summary>
        public ConfigurationSettingsBase Settings
        {
            // The grid edits its selected object in place, so this returns the same instance that
            // was assigned, already changed.
            get { return (ConfigurationSettingsBase)m_PropertyGrid.SelectedObject; }
            set { m_PropertyGrid.SelectedObject = value; }
        }
    }
}
