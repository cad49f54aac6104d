namespace Jalvefen.Windows.ASANetwork
{
    partial class History
    {
        private System.ComponentModel.IContainer components = null;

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
            this.components = new System.ComponentModel.Container();
            this.historyDataGrid = new System.Windows.Forms.DataGrid();
            this.BTN_ShowData = new System.Windows.Forms.Button();
            this.BTN_StopQuery = new System.Windows.Forms.Button();
            this.BTN_Query = new System.Windows.Forms.Button();
            this.awnHistoryClient1 = new AxoNet.AwnClient.AwnHistoryClient(this.components);
            this.lblInfo = new System.Windows.Forms.Label();
            this.awnHistoryDisplayAdapter1 = new AxoNet.AwnClient.AwnHistoryDisplayAdapter();
            ((System.ComponentModel.ISupportInitialize)(this.historyDataGrid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.awnHistoryClient1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.awnHistoryDisplayAdapter1)).BeginInit();
            this.SuspendLayout();
            // 
            // historyDataGrid
            // 
            this.historyDataGrid.DataMember = "";
            this.historyDataGrid.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.historyDataGrid.Location = new System.Drawing.Point(12, 12);
            this.historyDataGrid.Name = "historyDataGrid";
            this.historyDataGrid.ReadOnly = true;
            this.historyDataGrid.Size = new System.Drawing.Size(776, 336);
            this.historyDataGrid.TabIndex = 0;
            // 
            // BTN_ShowData
            // 
            this.BTN_ShowData.Location = new System.Drawing.Point(696, 399);
            this.BTN_ShowData.Name = "BTN_ShowData";
            this.BTN_ShowData.Size = new System.Drawing.Size(75, 23);
            this.BTN_ShowData.TabIndex = 6;
            this.BTN_ShowData.Text = "Show Data";
            this.BTN_ShowData.UseVisualStyleBackColor = true;
            this.BTN_ShowData.Click += new System.EventHandler(this.BTN_ShowData_Click);
            // 
            // BTN_StopQuery
            // 
            this.BTN_StopQuery.Location = new System.Drawing.Point(564, 399);
            this.BTN_StopQuery.Name = "BTN_StopQuery";
            this.BTN_StopQuery.Size = new System.Drawing.Size(75, 23);
            this.BTN_StopQuery.TabIndex = 5;
            this.BTN_StopQuery.Text = "Stop Query";
            this.BTN_StopQuery.UseVisualStyleBackColor = true;
            this.BTN_StopQuery.Click += new System.EventHandler(this.BTN_StopQuery_Click);
            // 
            // BTN_Query
            // 
            this.BTN_Query.Location = new System.Drawing.Point(436, 399);
            this.BTN_Query.Name = "BTN_Query";
            this.BTN_Query.Size = new System.Drawing.Size(75, 23);
            this.BTN_Query.TabIndex = 4;
            this.BTN_Query.Text = "Query";
            this.BTN_Query.UseVisualStyleBackColor = true;
            this.BTN_Query.Click += new System.EventHandler(this.BTN_Query_Click);
            // 
            // awnHistoryClient1
            // 
            this.awnHistoryClient1.Address = "";
            this.awnHistoryClient1.ConfigFile = "Services.xml";
            this.awnHistoryClient1.DisplayAdapter = this.awnHistoryDisplayAdapter1;
            this.awnHistoryClient1.License = "YOUR_LICENSE_KEY";
            this.awnHistoryClient1.ListSaveDir = null;
            this.awnHistoryClient1.SortKey = AxoNet.AwnCollection.AwnCollectionSortKey.DateTime;
            this.awnHistoryClient1.TempDir = System.IO.Path.GetTempPath();
            this.awnHistoryClient1.ConnectEvent += new System.EventHandler(this.AwnHistoryClient1_ConnectEvent);
            this.awnHistoryClient1.DisconnectEvent += new System.EventHandler(this.AwnHistoryClient1_DisconnectEvent);
            this.awnHistoryClient1.QueryEndedEvent += new AxoNet.AwnClient.AwnClientQueryEventHandler(this.AwnHistoryClient1_QueryEndedEvent);
            this.awnHistoryClient1.QueryRunningEvent += new AxoNet.AwnClient.AwnClientQueryEventHandler(this.AwnHistoryClient1_QueryRunningEvent);
            // 
            // lblInfo
            // 
            this.lblInfo.AutoSize = true;
            this.lblInfo.Location = new System.Drawing.Point(12, 428);
            this.lblInfo.Name = "lblInfo";
            this.lblInfo.Size = new System.Drawing.Size(0, 13);
            this.lblInfo.TabIndex = 7;
            // 
            // awnHistoryDisplayAdapter1
            // 
            this.awnHistoryDisplayAdapter1.ColumnHeaderDateTime = "Date/Time";
            this.awnHistoryDisplayAdapter1.ColumnHeaderResult = "Result";
            this.awnHistoryDisplayAdapter1.ColumnHeaderService = "Service";
            this.awnHistoryDisplayAdapter1.ColumnHeaderVehicle = "Vehicle";
            this.awnHistoryDisplayAdapter1.ColumnWidths = new int[] {
        75,
        100,
        100,
        200};
            this.awnHistoryDisplayAdapter1.Display = this.historyDataGrid;
            this.awnHistoryDisplayAdapter1.Index = -1;
            this.awnHistoryDisplayAdapter1.OwnDLoc = null;
            // 
            // History
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(6F, 13F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.lblInfo);
            this.Controls.Add(this.BTN_ShowData);
            this.Controls.Add(this.BTN_StopQuery);
            this.Controls.Add(this.BTN_Query);
            this.Controls.Add(this.historyDataGrid);
            this.Name = "History";
            this.Text = "History";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.History_FormClosed);
            this.Load += new System.EventHandler(this.History_Load);
            ((System.ComponentModel.ISupportInitialize)(this.historyDataGrid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.awnHistoryClient1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.awnHistoryDisplayAdapter1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.DataGrid historyDataGrid;
        private System.Windows.Forms.Button BTN_ShowData;
        private System.Windows.Forms.Button BTN_StopQuery;
        private System.Windows.Forms.Button BTN_Query;
        private AxoNet.AwnClient.AwnHistoryClient awnHistoryClient1;
        private System.Windows.Forms.Label lblInfo;
        private AxoNet.AwnClient.AwnHistoryDisplayAdapter awnHistoryDisplayAdapter1;
    }
}
