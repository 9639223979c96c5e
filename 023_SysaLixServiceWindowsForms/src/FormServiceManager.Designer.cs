namespace SysaLix.Service.WindowsForms
{
    partial class FormServiceManager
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
            this.toolStrip = new System.Windows.Forms.ToolStrip();
            this.btnStart = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.sepStartType = new System.Windows.Forms.ToolStripSeparator();
            this.lblStartType = new System.Windows.Forms.ToolStripLabel();
            this.cmbStartType = new System.Windows.Forms.ToolStripComboBox();
            this.sepControlPanel = new System.Windows.Forms.ToolStripSeparator();
            this.btnControlPanel = new System.Windows.Forms.ToolStripButton();
            this.splitMain = new System.Windows.Forms.SplitContainer();
            this.grpProviders = new System.Windows.Forms.GroupBox();
            this.dgvProviders = new System.Windows.Forms.DataGridView();
            this.pnlCreate = new System.Windows.Forms.Panel();
            this.lblName = new System.Windows.Forms.Label();
            this.txtName = new System.Windows.Forms.TextBox();
            this.lblRemark = new System.Windows.Forms.Label();
            this.txtRemark = new System.Windows.Forms.TextBox();
            this.btnCreate = new System.Windows.Forms.Button();
            this.splitRight = new System.Windows.Forms.SplitContainer();
            this.dgvServices = new System.Windows.Forms.DataGridView();
            this.tabDetail = new System.Windows.Forms.TabControl();
            this.tabConfig = new System.Windows.Forms.TabPage();
            this.propertyGrid = new System.Windows.Forms.PropertyGrid();
            this.pnlConfig = new System.Windows.Forms.Panel();
            this.btnSaveConfig = new System.Windows.Forms.Button();
            this.tabDeps = new System.Windows.Forms.TabPage();
            this.dgvDeps = new System.Windows.Forms.DataGridView();
            this.pnlDeps = new System.Windows.Forms.Panel();
            this.cmbDepService = new System.Windows.Forms.ComboBox();
            this.btnSetDep = new System.Windows.Forms.Button();
            this.tabMessages = new System.Windows.Forms.TabPage();
            this.lstMessages = new System.Windows.Forms.ListBox();
            this.toolStrip.SuspendLayout();
            this.splitMain.Panel1.SuspendLayout();
            this.splitMain.Panel2.SuspendLayout();
            this.splitMain.SuspendLayout();
            this.grpProviders.SuspendLayout();
            this.pnlCreate.SuspendLayout();
            this.splitRight.Panel1.SuspendLayout();
            this.splitRight.Panel2.SuspendLayout();
            this.splitRight.SuspendLayout();
            this.tabDetail.SuspendLayout();
            this.tabConfig.SuspendLayout();
            this.pnlConfig.SuspendLayout();
            this.tabDeps.SuspendLayout();
            this.pnlDeps.SuspendLayout();
            this.tabMessages.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip
            // 
            this.toolStrip.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnStart,
            this.btnStop,
            this.btnDelete,
            this.sepStartType,
            this.lblStartType,
            this.cmbStartType,
            this.sepControlPanel,
            this.btnControlPanel});
            this.toolStrip.Name = "toolStrip";
            this.toolStrip.GripStyle = System.Windows.Forms.ToolStripGripStyle.Hidden;
            // 
            // btnStart
            // 
            this.btnStart.Name = "btnStart";
            this.btnStart.Text = "启动";
            this.btnStart.Click += new System.EventHandler(this.btnStart_Click);
            // 
            // btnStop
            // 
            this.btnStop.Name = "btnStop";
            this.btnStop.Text = "停止";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Text = "删除";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // lblStartType
            // 
            this.lblStartType.Name = "lblStartType";
            this.lblStartType.Text = "启动类型";
            // 
            // cmbStartType
            // 
            this.cmbStartType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbStartType.Name = "cmbStartType";
            this.cmbStartType.Size = new System.Drawing.Size(100, 25);
            this.cmbStartType.SelectedIndexChanged += new System.EventHandler(this.cmbStartType_SelectedIndexChanged);
            // 
            // btnControlPanel
            // 
            this.btnControlPanel.Name = "btnControlPanel";
            this.btnControlPanel.Text = "控制面板";
            this.btnControlPanel.Click += new System.EventHandler(this.btnControlPanel_Click);
            // 
            // splitMain
            // 
            this.splitMain.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitMain.Name = "splitMain";
            this.splitMain.Panel1.Controls.Add(this.grpProviders);
            this.splitMain.Panel2.Controls.Add(this.splitRight);
            this.splitMain.Size = new System.Drawing.Size(1000, 625);
            this.splitMain.SplitterDistance = 320;
            // 
            // grpProviders
            // 
            this.grpProviders.Controls.Add(this.dgvProviders);
            this.grpProviders.Controls.Add(this.pnlCreate);
            this.grpProviders.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grpProviders.Name = "grpProviders";
            this.grpProviders.Text = "服务类型";
            // 
            // dgvProviders
            // 
            SetupGrid(this.dgvProviders);
            this.dgvProviders.Name = "dgvProviders";
            // 
            // pnlCreate
            // 
            this.pnlCreate.Controls.Add(this.lblName);
            this.pnlCreate.Controls.Add(this.txtName);
            this.pnlCreate.Controls.Add(this.lblRemark);
            this.pnlCreate.Controls.Add(this.txtRemark);
            this.pnlCreate.Controls.Add(this.btnCreate);
            this.pnlCreate.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlCreate.Name = "pnlCreate";
            this.pnlCreate.Size = new System.Drawing.Size(314, 96);
            // 
            // lblName
            // 
            this.lblName.Location = new System.Drawing.Point(6, 9);
            this.lblName.Name = "lblName";
            this.lblName.Size = new System.Drawing.Size(50, 20);
            this.lblName.Text = "名称";
            // 
            // txtName
            // 
            this.txtName.Location = new System.Drawing.Point(60, 6);
            this.txtName.Name = "txtName";
            this.txtName.Size = new System.Drawing.Size(240, 21);
            // 
            // lblRemark
            // 
            this.lblRemark.Location = new System.Drawing.Point(6, 37);
            this.lblRemark.Name = "lblRemark";
            this.lblRemark.Size = new System.Drawing.Size(50, 20);
            this.lblRemark.Text = "备注";
            // 
            // txtRemark
            // 
            this.txtRemark.Location = new System.Drawing.Point(60, 34);
            this.txtRemark.Name = "txtRemark";
            this.txtRemark.Size = new System.Drawing.Size(240, 21);
            // 
            // btnCreate
            // 
            this.btnCreate.Location = new System.Drawing.Point(200, 62);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(100, 26);
            this.btnCreate.Text = "创建服务";
            this.btnCreate.Click += new System.EventHandler(this.btnCreate_Click);
            // 
            // splitRight
            // 
            this.splitRight.Dock = System.Windows.Forms.DockStyle.Fill;
            this.splitRight.Name = "splitRight";
            this.splitRight.Orientation = System.Windows.Forms.Orientation.Horizontal;
            this.splitRight.Panel1.Controls.Add(this.dgvServices);
            this.splitRight.Panel2.Controls.Add(this.tabDetail);
            this.splitRight.Size = new System.Drawing.Size(676, 625);
            this.splitRight.SplitterDistance = 260;
            // 
            // dgvServices
            // 
            SetupGrid(this.dgvServices);
            this.dgvServices.Name = "dgvServices";
            this.dgvServices.SelectionChanged += new System.EventHandler(this.dgvServices_SelectionChanged);
            // 
            // tabDetail
            // 
            this.tabDetail.Controls.Add(this.tabConfig);
            this.tabDetail.Controls.Add(this.tabDeps);
            this.tabDetail.Controls.Add(this.tabMessages);
            this.tabDetail.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabDetail.Name = "tabDetail";
            // 
            // tabConfig
            // 
            this.tabConfig.Controls.Add(this.propertyGrid);
            this.tabConfig.Controls.Add(this.pnlConfig);
            this.tabConfig.Name = "tabConfig";
            this.tabConfig.Text = "配置";
            // 
            // propertyGrid
            // 
            this.propertyGrid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid.Name = "propertyGrid";
            // 
            // pnlConfig
            // 
            this.pnlConfig.Controls.Add(this.btnSaveConfig);
            this.pnlConfig.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlConfig.Name = "pnlConfig";
            this.pnlConfig.Size = new System.Drawing.Size(660, 36);
            // 
            // btnSaveConfig
            // 
            this.btnSaveConfig.Location = new System.Drawing.Point(6, 5);
            this.btnSaveConfig.Name = "btnSaveConfig";
            this.btnSaveConfig.Size = new System.Drawing.Size(100, 26);
            this.btnSaveConfig.Text = "保存配置";
            this.btnSaveConfig.Click += new System.EventHandler(this.btnSaveConfig_Click);
            // 
            // tabDeps
            // 
            this.tabDeps.Controls.Add(this.dgvDeps);
            this.tabDeps.Controls.Add(this.pnlDeps);
            this.tabDeps.Name = "tabDeps";
            this.tabDeps.Text = "依赖";
            // 
            // dgvDeps
            // 
            SetupGrid(this.dgvDeps);
            this.dgvDeps.Name = "dgvDeps";
            this.dgvDeps.SelectionChanged += new System.EventHandler(this.dgvDeps_SelectionChanged);
            // 
            // pnlDeps
            // 
            this.pnlDeps.Controls.Add(this.cmbDepService);
            this.pnlDeps.Controls.Add(this.btnSetDep);
            this.pnlDeps.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.pnlDeps.Name = "pnlDeps";
            this.pnlDeps.Size = new System.Drawing.Size(660, 36);
            // 
            // cmbDepService
            // 
            this.cmbDepService.DisplayMember = "Name";
            this.cmbDepService.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDepService.Location = new System.Drawing.Point(6, 7);
            this.cmbDepService.Name = "cmbDepService";
            this.cmbDepService.Size = new System.Drawing.Size(240, 20);
            // 
            // btnSetDep
            // 
            this.btnSetDep.Location = new System.Drawing.Point(252, 5);
            this.btnSetDep.Name = "btnSetDep";
            this.btnSetDep.Size = new System.Drawing.Size(100, 26);
            this.btnSetDep.Text = "设置依赖";
            this.btnSetDep.Click += new System.EventHandler(this.btnSetDep_Click);
            // 
            // tabMessages
            // 
            this.tabMessages.Controls.Add(this.lstMessages);
            this.tabMessages.Name = "tabMessages";
            this.tabMessages.Text = "消息";
            // 
            // lstMessages
            // 
            this.lstMessages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstMessages.HorizontalScrollbar = true;
            this.lstMessages.IntegralHeight = false;
            this.lstMessages.Name = "lstMessages";
            // 
            // FormServiceManager
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 12F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 650);
            this.Controls.Add(this.splitMain);
            this.Controls.Add(this.toolStrip);
            this.Name = "FormServiceManager";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "服务管理";
            this.toolStrip.ResumeLayout(false);
            this.toolStrip.PerformLayout();
            this.splitMain.Panel1.ResumeLayout(false);
            this.splitMain.Panel2.ResumeLayout(false);
            this.splitMain.ResumeLayout(false);
            this.grpProviders.ResumeLayout(false);
            this.pnlCreate.ResumeLayout(false);
            this.pnlCreate.PerformLayout();
            this.splitRight.Panel1.ResumeLayout(false);
            this.splitRight.Panel2.ResumeLayout(false);
            this.splitRight.ResumeLayout(false);
            this.tabDetail.ResumeLayout(false);
            this.tabConfig.ResumeLayout(false);
            this.pnlConfig.ResumeLayout(false);
            this.tabDeps.ResumeLayout(false);
            this.pnlDeps.ResumeLayout(false);
            this.tabMessages.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// The three lists are read-only grids with one selected row at a time.
        /// </summary>
        private static void SetupGrid(System.Windows.Forms.DataGridView grid)
        {
            grid.AllowUserToAddRows = false;
            grid.AllowUserToDeleteRows = false;
            grid.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.Fill;
            grid.Dock = System.Windows.Forms.DockStyle.Fill;
            grid.MultiSelect = false;
            grid.ReadOnly = true;
            grid.RowHeadersVisible = false;
            grid.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.FullRowSelect;
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip;
        private System.Windows.Forms.ToolStripButton btnStart;
        private System.Windows.Forms.ToolStripButton btnStop;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripSeparator sepStartType;
        private System.Windows.Forms.ToolStripLabel lblStartType;
        private System.Windows.Forms.ToolStripComboBox cmbStartType;
        private System.Windows.Forms.ToolStripSeparator sepControlPanel;
        private System.Windows.Forms.ToolStripButton btnControlPanel;
        private System.Windows.Forms.SplitContainer splitMain;
        private System.Windows.Forms.GroupBox grpProviders;
        private System.Windows.Forms.DataGridView dgvProviders;
        private System.Windows.Forms.Panel pnlCreate;
        private System.Windows.Forms.Label lblName;
        private System.Windows.Forms.TextBox txtName;
        private System.Windows.Forms.Label lblRemark;
        private System.Windows.Forms.TextBox txtRemark;
        private System.Windows.Forms.Button btnCreate;
        private System.Windows.Forms.SplitContainer splitRight;
        private System.Windows.Forms.DataGridView dgvServices;
        private System.Windows.Forms.TabControl tabDetail;
        private System.Windows.Forms.TabPage tabConfig;
        private System.Windows.Forms.PropertyGrid propertyGrid;
        private System.Windows.Forms.Panel pnlConfig;
        private System.Windows.Forms.Button btnSaveConfig;
        private System.Windows.Forms.TabPage tabDeps;
        private System.Windows.Forms.DataGridView dgvDeps;
        private System.Windows.Forms.Panel pnlDeps;
        private System.Windows.Forms.ComboBox cmbDepService;
        private System.Windows.Forms.Button btnSetDep;
        private System.Windows.Forms.TabPage tabMessages;
        private System.Windows.Forms.ListBox lstMessages;
    }
}
