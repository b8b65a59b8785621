namespace DRALETRA.Platform
{
    partial class FrmMain
    {
        private System.Windows.Forms.DataGridView dgvPrintData;

        private void InitializeComponent()
        {
            this.dgvPrintData = new System.Windows.Forms.DataGridView();
            ((System.ComponentModel.ISupportInitialize)(this.dgvPrintData)).BeginInit();
            this.SuspendLayout();
            // 
            // dgvPrintData
            // 
            this.dgvPrintData.AllowUserToAddRows = false;
            this.dgvPrintData.AutoSizeColumnsMode = System.Windows.Forms.DataGridViewAutoSizeColumnsMode.AllCells;
            this.dgvPrintData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.dgvPrintData.Name = "dgvPrintData";
            this.dgvPrintData.ReadOnly = true;
            // 
            // FrmMain
            // 
            this.ClientSize = new System.Drawing.Size(800, 450);
            this.Controls.Add(this.dgvPrintData);
            this.Name = "FrmMain";
            this.Text = "打印记录";
            this.Load += new System.EventHandler(this.FrmMain_Load);
            ((System.ComponentModel.ISupportInitialize)(this.dgvPrintData)).EndInit();
            this.ResumeLayout(false);
        }
    }
}
