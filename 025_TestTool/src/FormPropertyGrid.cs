using System.Windows.Forms;

namespace TestTool
{
    /// <summary>
    /// Edits the public properties of one settings object; "确定" and "取消" close it with their
    /// dialog result (the grid writes into the object as it is edited).
    /// </summary>
    internal class FormPropertyGrid : Form
    {
        public FormPropertyGrid(object selectedObject)
        {
            Text = "设置";
            ClientSize = new System.Drawing.Size(420, 480);
            StartPosition = FormStartPosition.CenterParent;
            var grid = new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = selectedObject };
            var buttons = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
            var cancel = new Button { Text = "取消", DialogResult = DialogResult.Cancel };
            var ok = new Button { Text = "确定", DialogResult = DialogResult.OK };
            buttons.Controls.Add(cancel);
            buttons.Controls.Add(ok);
            Controls.Add(grid);
            Controls.Add(buttons);
            AcceptButton = ok;
            CancelButton = cancel;
        }
    }
}
