namespace DaldeZo.Common
{
    partial class FormDepConfig
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.splitMain = new System.Windows.Forms.SplitContainer();
            this.dgvDependents = new System.Windows.Forms.DataGridView();
            this.colName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colInterface = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.colSelected = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.grpServices = new System.Windows.Forms.GroupBox();
            this.lstServices = new System.Windows.Forms.ListBox();
            this.pnlSelect = new System.Windows.Forms.Panel();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnClear = new System.Windows.Forms.Button();
            this.pnlButtons = new System.Windows.Forms.Panel();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.grpServices.SuspendLayout();
            this.pnlSelect.SuspendLayout();
            this.pnlButtons.SuspendLayout();
            this.SuspendLayout();
            // 
            // splitMain
            // 
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.Name = "splitMain";
            this.splitMain.Panel1.Controls.Add(this.dgvDependents);
            this.splitMain.Panel2.Controls.Add(this.grpServices);
            this.splitMain.Size = new System.Drawing.Size(760, 380);
            this.splitMain.SplitterDistance = 480;
            // 
            // dgvDependents
            // 
            this.dgvDependents.AllowUserToAddRows = false;
            this.dgvDependents.AllowUserToDeleteRows = false;
            this.dgvDependents.AutoGenerateColumns = false;
            this.dgvDependents.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            this.dgvDependents.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.colName,
            this.colInterface,
            this.colSelected});
            this.dgvDependents.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvDependents.MultiSelect = false;
            this.dgvDependents.Name = "dgvDependents";
            this.dgvDependents.ReadOnly = true;
            this.dgvDependents.RowHeadersVisible = false;
            this.dgvDependents.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
            this.dgvDependents.SelectionChanged += new System.EventHandler(this.dgvDependents_SelectionChanged);
            // 
            // colName
            // 
            this.colName.DataPropertyName = "Name";
            this.colName.HeaderText = "依赖项";
            this.colName.Name = "colName";
            // 
            // colInterface
            // 
            this.colInterface.DataPropertyName = "InterfaceType";
            this.colInterface.HeaderText = "接口";
            this.colInterface.Name = "colInterface";
            // 
            // colSelected
            // 
            this.colSelected.DataPropertyName = "SelectedName";
            this.colSelected.HeaderText = "已选服务";
            this.colSelected.Name = "colSelected";
            // 
            // grpServices
            // 
            this.grpServices.Controls.Add(this.lstServices);
            this.grpServices.Controls.Add(this.pnlSelect);
            this.grpServices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpServices.Name = "grpServices";
            this.grpServices.Text = "可选服务";
            // 
            // lstServices
            // 
            this.lstServices.DisplayMember = "Name";
            this.lstServices.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstServices.IntegralHeight = false;
            this.lstServices.Name = "lstServices";
            this.lstServices.DoubleClick += new System.EventHandler(this.btnSelect_Click);
            // 
            // pnlSelect
            // 
            this.pnlSelect.Controls.Add(this.btnSelect);
            this.pnlSelect.Controls.Add(this.btnClear);
            this.pnlSelect.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlSelect.Name = "pnlSelect";
            this.pnlSelect.Size = new System.Drawing.Size(270, 36);
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new System.Drawing.Point(6, 5);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(80, 26);
            this.btnSelect.Text = "选择";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnClear
            // 
            this.btnClear.Location = new System.Drawing.Point(92, 5);
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(80, 26);
            this.btnClear.Text = "清除";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // pnlButtons
            // 
            this.pnlButtons.Controls.Add(this.btnOK);
            this.pnlButtons.Controls.Add(this.btnCancel);
            this.pnlButtons.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlButtons.Name = "pnlButtons";
            this.pnlButtons.Size = new System.Drawing.Size(760, 40);
            // 
            // btnOK
            // 
            this.btnOK.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnOK.Location = new System.Drawing.Point(588, 7);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(80, 26);
            this.btnOK.Text = "确定";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right;
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(674, 7);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(80, 26);
            this.btnCancel.Text = "取消";
            // 
            // FormDepConfig
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(760, 420);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.pnlButtons);
            this.Name = "FormDepConfig";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "依赖组件配置";
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            this.splitMain.ResumeLayout(false);
            this.grpServices.ResumeLayout(false);
            this.pnlSelect.ResumeLayout(false);
            this.pnlButtons.ResumeLayout(false);
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.SplitContainer splitMain;
        private System.Windows.Forms.DataGridView dgvDependents;
        private System.Windows.Forms.DataGridViewTextBoxColumn colName;
        private System.Windows.Forms.DataGridViewTextBoxColumn colInterface;
        private System.Windows.Forms.DataGridViewTextBoxColumn colSelected;
        private System.Windows.Forms.GroupBox grpServices;
        private System.Windows.Forms.ListBox lstServices;
        private System.Windows.Forms.Panel pnlSelect;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.Button btnClear;
        private System.Windows.Forms.Panel pnlButtons;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
