/*
 * Runs history queries through the AwnHistoryClient component, whose display adapter (wired in the
 * designer) fills the data grid. Loading the form gives the client a save folder and activates it,
 * and closing the form deactivates it. Client events write the connection state and the received
 * item count into the label. The buttons start or abort a query, and open the selected result in
 * Notepad when that result is a file.
 */
using System;
using System.Windows.Forms;
using AxoNet.AwnClient;
using AxoNet.AwnCore.Interfaces;
using AxoNet.AwnCore;
using NLog;

namespace Jalvefen.Windows.ASANetwork
{
    public partial class History : Form
    {
        public History()
        {
            InitializeComponent();
        }

        private void History_Load(object sender, EventArgs e)
        {
            string appData = Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);
            string historySaveDir = appData + @"\AwnDemo1";
            // This is set before Active is turned on, because the designer leaves ListSaveDir
            // null.
            awnHistoryClient1.ListSaveDir = historySaveDir;
            awnHistoryClient1.Active = true;
        }

        private void History_FormClosed(object sender, FormClosedEventArgs e)
        {
            awnHistoryClient1.Active = false;
        }

        #region .. Events ..
        private void AwnHistoryClient1_ConnectEvent(object sender, EventArgs e)
        {
            lblInfo.Text = "Connected";
        }

        private void AwnHistoryClient1_DisconnectEvent(object sender, EventArgs e)
        {
            lblInfo.Text = "Disconnected";
        }

        private void AwnHistoryClient1_QueryRunningEvent(object sender, AwnClientQueryEventArgs e)
        {
            // e.Count is shown as the query progresses, and again as the final total when the
            // query ends.
            lblInfo.Text = String.Format("Query running, {0} items received", e.Count);
        }

        private void AwnHistoryClient1_QueryEndedEvent(object sender, AwnClientQueryEventArgs e)
        {
            lblInfo.Text = String.Format("Query finished, {0} items received", e.Count);
        }
        #endregion

        #region .. UI Events ..
        private void BTN_Query_Click(object sender, EventArgs e)
        {
            awnHistoryClient1.QueryResult("", "*", new AwnDateTime(AwnDateTimeType.DateTimeOnly));
        }

        private void BTN_StopQuery_Click(object sender, EventArgs e)
        {
            awnHistoryClient1.AbortQuery();
        }

        private void BTN_ShowData_Click(object sender, EventArgs e)
        {
            // The grid row number is used directly as an index into ResultList.
            int nRow = historyDataGrid.CurrentCell.RowNumber;

            // The method returns without action when the row falls outside the list. For example,
            // row 3 with 3 results is out of range.
            if (nRow < 0 || nRow >= awnHistoryClient1.ResultList.Count)
                return;

            IAwnData tmpData = awnHistoryClient1.ResultList[nRow].Data;

            if (tmpData is IAwnFile)
            {
                IAwnFile tmpFile = tmpData as IAwnFile;
                // The quotes keep a path containing spaces as a single Notepad argument.
                System.Diagnostics.Process.Start("notepad.exe", "\"" + tmpFile.FileName + "\"");
            }
            else if (tmpData is IAwnMemory)
            {
                byte[] image = (tmpData as IAwnMemory).MemoryData;
            }
        }
        #endregion
    }
}
