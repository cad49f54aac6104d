using System.Drawing;
using System.Windows.Forms;

namespace Jalvefen.Windows.ASANetwork
{
    partial class Orders
    {
        /// <summary>
        /// Variabile di progettazione necessaria.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        #region Windows Form Designer generated code

        /// <summary>
        /// Pulire le risorse in uso.
        /// </summary>
        /// <param name="disposing">ha valore true se le risorse gestite devono essere eliminate, false in caso contrario.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (this.components != null))
            {
                this.components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Metodo necessario per il supporto della finestra di progettazione. Non modificare
        /// il contenuto del metodo con l'editor di codice.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            var resources = new System.ComponentModel.ComponentResourceManager(typeof(Orders));
            this.awnOrderClient = new AxoNet.AwnClient.AwnOrderClient(this.components);
            this.awnOrderDisplayAdapter = new AxoNet.AwnClient.AwnOrderDisplayAdapter();
            this.DG_Orders = new System.Windows.Forms.DataGrid();
            this.lblConnectionState = new System.Windows.Forms.Label();
            this.BTN_History = new System.Windows.Forms.Button();
            this.DGV_Devices = new System.Windows.Forms.DataGridView();
            this.DGVCol_DeviceModelName = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVCol_DeviceStatus = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVCol_SerialNumber = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.DGVCol_VehiclePlate = new System.Windows.Forms.DataGridViewTextBoxColumn();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.MS_TopMenu = new System.Windows.Forms.MenuStrip();
            this.tSMI_Settings = new System.Windows.Forms.ToolStripMenuItem();
            this.tSMI_ChangeCountry = new System.Windows.Forms.ToolStripMenuItem();
            this.tSMI_ChangeLanguage = new System.Windows.Forms.ToolStripMenuItem();
            this.tSMI_ASAReportLanguage = new System.Windows.Forms.ToolStripMenuItem();
            this.tSMI_UILanguage = new System.Windows.Forms.ToolStripMenuItem();
            this.tSMI_ChangeClientDLOC = new System.Windows.Forms.ToolStripMenuItem();
            this.tSTB_DLOC = new System.Windows.Forms.ToolStripTextBox();
            this.tSMI_About = new System.Windows.Forms.ToolStripMenuItem();
            this.tSMI_Manuals = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.awnOrderClient)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.awnOrderDisplayAdapter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DG_Orders)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.DGV_Devices)).BeginInit();
            this.MS_TopMenu.SuspendLayout();
            this.SuspendLayout();
            // 
            // awnOrderClient
            // 
            this.awnOrderClient.Address = null;
            this.awnOrderClient.ConfigFile = "Services.xml";
            this.awnOrderClient.DisplayAdapter = this.awnOrderDisplayAdapter;
            this.awnOrderClient.Filter = null;
            this.awnOrderClient.License = "YOUR_AWN_LICENSE_KEY";
            this.awnOrderClient.ListSaveDir = null;
            this.awnOrderClient.SortKey = AxoNet.AwnCollection.AwnCollectionSortKey.Order;
            // 
            // awnOrderDisplayAdapter
            // 
            this.awnOrderDisplayAdapter.ColumnHeaderDescription = "Description";
            this.awnOrderDisplayAdapter.ColumnHeaderOrder = "Order";
            this.awnOrderDisplayAdapter.ColumnHeaderPlate = "Plate";
            this.awnOrderDisplayAdapter.ColumnHeaderPos = "Pos";
            this.awnOrderDisplayAdapter.ColumnHeaderState = "State";
            this.awnOrderDisplayAdapter.ColumnWidths = new int[] {
        75,
        25,
        50,
        75,
        225};
            this.awnOrderDisplayAdapter.Display = this.DG_Orders;
            this.awnOrderDisplayAdapter.Index = -1;
            this.awnOrderDisplayAdapter.OwnDLoc = null;
            this.awnOrderDisplayAdapter.ShowAllOrders = false;
            this.awnOrderDisplayAdapter.ShowVehicle = false;
            // 
            // DG_Orders
            // 
            resources.ApplyResources(this.DG_Orders, "DG_Orders");
            this.DG_Orders.DataMember = "";
            this.DG_Orders.HeaderForeColor = System.Drawing.SystemColors.ControlText;
            this.DG_Orders.Name = "DG_Orders";
            this.DG_Orders.ReadOnly = true;
            // 
            // lblConnectionState
            // 
            resources.ApplyResources(this.lblConnectionState, "lblConnectionState");
            this.lblConnectionState.Name = "lblConnectionState";
            // 
            // BTN_History
            // 
            resources.ApplyResources(this.BTN_History, "BTN_History");
            this.BTN_History.Name = "BTN_History";
            this.BTN_History.UseVisualStyleBackColor = true;
            this.BTN_History.Click += new System.EventHandler(this.BTN_History_Click);
            // 
            // DGV_Devices
            // 
            this.DGV_Devices.AllowUserToAddRows = false;
            this.DGV_Devices.AllowUserToDeleteRows = false;
            resources.ApplyResources(this.DGV_Devices, "DGV_Devices");
            this.DGV_Devices.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.AutoSize;
            this.DGV_Devices.Columns.AddRange(new System.Windows.Forms.DataGridViewColumn[] {
            this.DGVCol_DeviceModelName,
            this.DGVCol_DeviceStatus,
            this.DGVCol_SerialNumber,
            this.DGVCol_VehiclePlate});
            this.DGV_Devices.Name = "DGV_Devices";
            // 
            // DGVCol_DeviceModelName
            // 
            this.DGVCol_DeviceModelName.DataPropertyName = "Model";
            resources.ApplyResources(this.DGVCol_DeviceModelName, "DGVCol_DeviceModelName");
            this.DGVCol_DeviceModelName.Name = "DGVCol_DeviceModelName";
            this.DGVCol_DeviceModelName.ReadOnly = true;
            // 
            // DGVCol_DeviceStatus
            // 
            this.DGVCol_DeviceStatus.DataPropertyName = "Status";
            resources.ApplyResources(this.DGVCol_DeviceStatus, "DGVCol_DeviceStatus");
            this.DGVCol_DeviceStatus.Name = "DGVCol_DeviceStatus";
            this.DGVCol_DeviceStatus.ReadOnly = true;
            // 
            // DGVCol_SerialNumber
            // 
            this.DGVCol_SerialNumber.DataPropertyName = "SerialNumber";
            resources.ApplyResources(this.DGVCol_SerialNumber, "DGVCol_SerialNumber");
            this.DGVCol_SerialNumber.Name = "DGVCol_SerialNumber";
            this.DGVCol_SerialNumber.ReadOnly = true;
            // 
            // DGVCol_VehiclePlate
            // 
            this.DGVCol_VehiclePlate.DataPropertyName = "Plate";
            resources.ApplyResources(this.DGVCol_VehiclePlate, "DGVCol_VehiclePlate");
            this.DGVCol_VehiclePlate.Name = "DGVCol_VehiclePlate";
            this.DGVCol_VehiclePlate.ReadOnly = true;
            // 
            // label1
            // 
            resources.ApplyResources(this.label1, "label1");
            this.label1.Name = "label1";
            // 
            // label2
            // 
            resources.ApplyResources(this.label2, "label2");
            this.label2.Name = "label2";
            // 
            // MS_TopMenu
            // 
            this.MS_TopMenu.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.MS_TopMenu.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tSMI_Settings,
            this.tSMI_About});
            this.MS_TopMenu.LayoutStyle = System.Windows.Forms.ToolStripLayoutStyle.HorizontalStackWithOverflow;
            resources.ApplyResources(this.MS_TopMenu, "MS_TopMenu");
            this.MS_TopMenu.Name = "MS_TopMenu";
            this.MS_TopMenu.ShowItemToolTips = true;
            // 
            // tSMI_Settings
            // 
            this.tSMI_Settings.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tSMI_ChangeCountry,
            this.tSMI_ChangeLanguage,
            this.tSMI_ChangeClientDLOC});
            this.tSMI_Settings.Name = "tSMI_Settings";
            resources.ApplyResources(this.tSMI_Settings, "tSMI_Settings");
            this.tSMI_Settings.DropDownOpening += new System.EventHandler(this.TSMI_Settings_DropDownOpening);
            // 
            // tSMI_ChangeCountry
            // 
            this.tSMI_ChangeCountry.Image = global::Jalvefen.Windows.ASANetwork.Properties.Resources.Scelta_lingua_12;
            this.tSMI_ChangeCountry.Name = "tSMI_ChangeCountry";
            resources.ApplyResources(this.tSMI_ChangeCountry, "tSMI_ChangeCountry");
            // 
            // tSMI_ChangeLanguage
            // 
            this.tSMI_ChangeLanguage.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tSMI_ASAReportLanguage,
            this.tSMI_UILanguage});
            this.tSMI_ChangeLanguage.Image = global::Jalvefen.Windows.ASANetwork.Properties.Resources.cambia_lingua;
            this.tSMI_ChangeLanguage.Name = "tSMI_ChangeLanguage";
            resources.ApplyResources(this.tSMI_ChangeLanguage, "tSMI_ChangeLanguage");
            // 
            // tSMI_ASAReportLanguage
            // 
            this.tSMI_ASAReportLanguage.Name = "tSMI_ASAReportLanguage";
            resources.ApplyResources(this.tSMI_ASAReportLanguage, "tSMI_ASAReportLanguage");
            // 
            // tSMI_UILanguage
            // 
            this.tSMI_UILanguage.Name = "tSMI_UILanguage";
            resources.ApplyResources(this.tSMI_UILanguage, "tSMI_UILanguage");
            // 
            // tSMI_ChangeClientDLOC
            // 
            this.tSMI_ChangeClientDLOC.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tSTB_DLOC});
            this.tSMI_ChangeClientDLOC.Image = global::Jalvefen.Windows.ASANetwork.Properties.Resources.aggiorna_DLoc;
            this.tSMI_ChangeClientDLOC.Name = "tSMI_ChangeClientDLOC";
            resources.ApplyResources(this.tSMI_ChangeClientDLOC, "tSMI_ChangeClientDLOC");
            // 
            // tSTB_DLOC
            // 
            resources.ApplyResources(this.tSTB_DLOC, "tSTB_DLOC");
            this.tSTB_DLOC.Name = "tSTB_DLOC";
            this.tSTB_DLOC.TextChanged += new System.EventHandler(this.TSTB_DLOC_TextChanged);
            // 
            // tSMI_About
            // 
            this.tSMI_About.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.tSMI_Manuals});
            this.tSMI_About.Name = "tSMI_About";
            resources.ApplyResources(this.tSMI_About, "tSMI_About");
            // 
            // tSMI_Manuals
            // 
            this.tSMI_Manuals.Name = "tSMI_Manuals";
            resources.ApplyResources(this.tSMI_Manuals, "tSMI_Manuals");
            this.tSMI_Manuals.Click += new System.EventHandler(this.TSMI_Manuals_Click);
            // 
            // Orders
            // 
            resources.ApplyResources(this, "$this");
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.DG_Orders);
            this.Controls.Add(this.DGV_Devices);
            this.Controls.Add(this.BTN_History);
            this.Controls.Add(this.lblConnectionState);
            this.Controls.Add(this.MS_TopMenu);
            this.MainMenuStrip = this.MS_TopMenu;
            this.Name = "Orders";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.Orders_FormClosing);
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.Orders_FormClosed);
            this.Load += new System.EventHandler(this.Orders_Load);
            ((System.ComponentModel.ISupportInitialize)(this.awnOrderClient)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.awnOrderDisplayAdapter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DG_Orders)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.DGV_Devices)).EndInit();
            this.MS_TopMenu.ResumeLayout(false);
            this.MS_TopMenu.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private AxoNet.AwnClient.AwnOrderClient awnOrderClient;
        private AxoNet.AwnClient.AwnOrderDisplayAdapter awnOrderDisplayAdapter;
        private System.Windows.Forms.DataGrid DG_Orders;
        private System.Windows.Forms.Label lblConnectionState;
        private Button BTN_History;
        private DataGridView DGV_Devices;
        private Label label1;
        private Label label2;
        private DataGridViewTextBoxColumn DGVCol_DeviceModelName;
        private DataGridViewTextBoxColumn DGVCol_DeviceStatus;
        private DataGridViewTextBoxColumn DGVCol_SerialNumber;
        private DataGridViewTextBoxColumn DGVCol_VehiclePlate;
        private MenuStrip MS_TopMenu;
        private ToolStripMenuItem tSMI_Settings;
        private ToolStripMenuItem tSMI_ChangeCountry;
        private ToolStripMenuItem tSMI_ChangeLanguage;
        private ToolStripMenuItem tSMI_ChangeClientDLOC;
        private ToolStripTextBox tSTB_DLOC;
        private ToolStripMenuItem tSMI_ASAReportLanguage;
        private ToolStripMenuItem tSMI_UILanguage;
        private ToolStripMenuItem tSMI_About;
        private ToolStripMenuItem tSMI_Manuals;
    }
}
