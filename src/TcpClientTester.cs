/*
 * Runs a Windows Forms TCP server that listens on a chosen local address and port, logs the bytes
 * each client sends as hex, and answers with bytes taken from rows of hex values typed or pasted
 * into a grid. The constructor fills the address list from the host's addresses, sizes the grid
 * from settings, restores the saved grid text through pasteData, and may start the server at once.
 * start_Server binds the socket and starts an async accept. rec_Connect starts receiving on each
 * new client and stores its socket, and rec_Data gathers incoming bytes and asks for a reply when
 * no more are pending. Socket callbacks run off the UI thread, so logging, storing client sockets
 * and sending replies all go through execRootThread, which moves them onto the UI thread. Closing
 * the form saves the grid text, port, interface index and running state for the next launch.
 */
using System;
using System.Drawing;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Windows.Forms;

using log4net;

namespace TcpClientTester
{
    public class TcpClientTester : Form
    {
        /// <summary>
        /// Named after this form's type; only the AddLogString branch of execRootThread writes to
        /// it, at Debug level.
        /// </summary>
        private static readonly ILog logger = LogManager.GetLogger(MethodInfo.GetCurrentMethod().DeclaringType);

        #region 列挙型
        /// <summary>
        /// Chooses which branch execRootThread runs once it is on the UI thread.
        /// </summary>
        public enum CallbackAction
        {
            /// <summary>
            /// Adds a timestamped line to the top of the status box and writes it to the log.
            /// </summary>
            AddLogString,
            /// <summary>
            /// Puts an accepted socket in the first free slot of soc_Cli, or closes it when every
            /// slot is taken.
            /// </summary>
            ClientSocketManagement,
            /// <summary>
            /// Sends the grid's current row to the socket as bytes, then moves the current cell
            /// down one row.
            /// </summary>
            SendMessageToClient
        }
        #endregion

        #region フィールド
        /// <summary>
        /// Has the same signature as execRootThread, so Invoke can call that method again on the UI
        /// thread.
        /// </summary>
        delegate void SetCallBack(CallbackAction actCode, Socket soc, string msg);

        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button cmdStart;
        private System.Windows.Forms.TextBox txtStatus;
        private System.Windows.Forms.NumericUpDown numPort;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Button cmdStop;
        private System.Windows.Forms.DataGridView dgvList;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.ComboBox cboIP;
        private System.Windows.Forms.Button cmdConfig;
        private System.Windows.Forms.Button cmdStatusClear;
        private System.Windows.Forms.Button cmdSend;
        private System.Windows.Forms.CheckBox chkIsMultiConnect;

        /// <summary>
        /// Listening socket; start_Server creates a new one each time it runs. cmdStop_Click closes
        /// it, and so does rec_Connect after the first accept when multiple connections are off.
        /// </summary>
        Socket soc_Srv = null;
        /// <summary>
        /// Fixed slots for accepted client sockets, sized to iMaxClientSocket in the constructor.
        /// Only ClientSocketManagement writes them, on the UI thread, and manual sending uses slot
        /// 0 alone.
        /// </summary>
        Socket[] soc_Cli = null;

        /// <summary>
        /// Read from MAX_CLIENT_SOCKET; it sets how many slots exist. With 0, every accepted
        /// connection is closed at once because no free slot is found.
        /// </summary>
        int iMaxClientSocket = 0;

        /// <summary>
        /// Data source of the address combo; each row pairs an address string with its index in
        /// Dns.GetHostAddresses, and that index is what cboIP.SelectedValue returns.
        /// </summary>
        System.Data.DataTable dtCbo;
        #endregion

        #region 画面定義
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            // components is disposed only when it was created and the call comes from Dispose, not
            // from a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// 画面部品の初期化
        /// </summary>
        private void InitializeComponent()
        {
            System.Windows.Forms.DataGridViewCellStyle dataGridViewCellStyle1 = new System.Windows.Forms.DataGridViewCellStyle();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(TcpClientTester));
            this.label2 = new System.Windows.Forms.Label();
            this.cmdStart = new System.Windows.Forms.Button();
            this.txtStatus = new System.Windows.Forms.TextBox();
            this.numPort = new System.Windows.Forms.NumericUpDown();
            this.label5 = new System.Windows.Forms.Label();
            this.cmdStop = new System.Windows.Forms.Button();
            this.dgvList = new System.Windows.Forms.DataGridView();
            this.label4 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cboIP = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.label7 = new System.Windows.Forms.Label();
            this.cmdConfig = new System.Windows.Forms.Button();
            this.cmdStatusClear = new System.Windows.Forms.Button();
            this.cmdSend = new System.Windows.Forms.Button();
            this.chkIsMultiConnect = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvList)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label2.Location = new System.Drawing.Point(9, 101);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(166, 17);
            this.label2.TabIndex = 1;
            this.label2.Text = "<<ステータス>>";
            // 
            // cmdStart
            // 
            this.cmdStart.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cmdStart.Location = new System.Drawing.Point(616, 12);
            this.cmdStart.Name = "cmdStart";
            this.cmdStart.Size = new System.Drawing.Size(116, 35);
            this.cmdStart.TabIndex = 2;
            this.cmdStart.Text = "開 始";
            this.cmdStart.UseVisualStyleBackColor = true;
            this.cmdStart.Click += new System.EventHandler(this.cmdStart_Click);
            // 
            // txtStatus
            // 
            this.txtStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtStatus.Font = new System.Drawing.Font("ＭＳ ゴシック", 9F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.txtStatus.Location = new System.Drawing.Point(12, 117);
            this.txtStatus.Multiline = true;
            this.txtStatus.Name = "txtStatus";
            this.txtStatus.ReadOnly = true;
            this.txtStatus.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtStatus.Size = new System.Drawing.Size(839, 137);
            this.txtStatus.TabIndex = 5;
            // 
            // numPort
            // 
            this.numPort.Location = new System.Drawing.Point(166, 50);
            this.numPort.Maximum = new decimal(new int[] {
            65535,
            0,
            0,
            0});
            this.numPort.Name = "numPort";
            this.numPort.Size = new System.Drawing.Size(120, 23);
            this.numPort.TabIndex = 11;
            this.numPort.TextAlign = System.Windows.Forms.HorizontalAlignment.Right;
            this.numPort.Value = new decimal(new int[] {
            1024,
            0,
            0,
            0});
            // 
            // label5
            // 
            this.label5.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label5.Location = new System.Drawing.Point(6, 51);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(154, 20);
            this.label5.TabIndex = 12;
            this.label5.Text = "リッスンポート：";
            this.label5.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // cmdStop
            // 
            this.cmdStop.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cmdStop.Location = new System.Drawing.Point(738, 12);
            this.cmdStop.Name = "cmdStop";
            this.cmdStop.Size = new System.Drawing.Size(116, 35);
            this.cmdStop.TabIndex = 13;
            this.cmdStop.Text = "停 止";
            this.cmdStop.UseVisualStyleBackColor = true;
            this.cmdStop.Click += new System.EventHandler(this.cmdStop_Click);
            // 
            // dgvList
            // 
            dataGridViewCellStyle1.BackColor = System.Drawing.Color.PaleGoldenrod;
            this.dgvList.AlternatingRowsDefaultCellStyle = dataGridViewCellStyle1;
            this.dgvList.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.dgvList.ColumnHeadersHeightSizeMode = System.Windows.Forms.DataGridViewColumnHeadersHeightSizeMode.DisableResizing;
            this.dgvList.ImeMode = System.Windows.Forms.ImeMode.Disable;
            this.dgvList.Location = new System.Drawing.Point(12, 295);
            this.dgvList.Name = "dgvList";
            this.dgvList.RowHeadersWidthSizeMode = System.Windows.Forms.DataGridViewRowHeadersWidthSizeMode.DisableResizing;
            this.dgvList.RowTemplate.Height = 21;
            this.dgvList.SelectionMode = System.Windows.Forms.DataGridViewSelectionMode.CellSelect;
            this.dgvList.Size = new System.Drawing.Size(842, 391);
            this.dgvList.TabIndex = 14;
            this.dgvList.CellValueChanged += new System.Windows.Forms.DataGridViewCellEventHandler(this.dgvList_CellValueChanged);
            this.dgvList.CellPainting += new System.Windows.Forms.DataGridViewCellPaintingEventHandler(this.dgvList_CellPainting);
            this.dgvList.KeyDown += new System.Windows.Forms.KeyEventHandler(this.dgvList_KeyDown);
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label4.Location = new System.Drawing.Point(19, 25);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(141, 15);
            this.label4.TabIndex = 19;
            this.label4.Text = "IPアドレス：";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.chkIsMultiConnect);
            this.groupBox2.Controls.Add(this.cboIP);
            this.groupBox2.Controls.Add(this.numPort);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Location = new System.Drawing.Point(12, 7);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(584, 86);
            this.groupBox2.TabIndex = 21;
            this.groupBox2.TabStop = false;
            // 
            // cboIP
            // 
            this.cboIP.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cboIP.FormattingEnabled = true;
            this.cboIP.Location = new System.Drawing.Point(166, 22);
            this.cboIP.Name = "cboIP";
            this.cboIP.Size = new System.Drawing.Size(357, 24);
            this.cboIP.TabIndex = 20;
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(9, 276);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(166, 17);
            this.label1.TabIndex = 26;
            this.label1.Text = "<<返信データ>>";
            // 
            // label6
            // 
            this.label6.Font = new System.Drawing.Font("ＭＳ ゴシック", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label6.Location = new System.Drawing.Point(138, 283);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(713, 11);
            this.label6.TabIndex = 27;
            this.label6.Text = "シート内のデータを手入力するときは、セルを選択して「F2」キーを押して下さい。";
            // 
            // label7
            // 
            this.label7.Font = new System.Drawing.Font("ＭＳ ゴシック", 8.25F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label7.Location = new System.Drawing.Point(138, 271);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(713, 10);
            this.label7.TabIndex = 28;
            this.label7.Text = "エクセルで編集したデータを、「Ctrl + V」で貼り付けで下さい。";
            // 
            // cmdConfig
            // 
            this.cmdConfig.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cmdConfig.Location = new System.Drawing.Point(738, 78);
            this.cmdConfig.Name = "cmdConfig";
            this.cmdConfig.Size = new System.Drawing.Size(116, 35);
            this.cmdConfig.TabIndex = 29;
            this.cmdConfig.Text = "設\u3000定";
            this.cmdConfig.UseVisualStyleBackColor = true;
            this.cmdConfig.Click += new System.EventHandler(this.cmdConfig_Click);
            // 
            // cmdStatusClear
            // 
            this.cmdStatusClear.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cmdStatusClear.Location = new System.Drawing.Point(137, 95);
            this.cmdStatusClear.Name = "cmdStatusClear";
            this.cmdStatusClear.Size = new System.Drawing.Size(79, 22);
            this.cmdStatusClear.TabIndex = 30;
            this.cmdStatusClear.Text = "クリア";
            this.cmdStatusClear.UseVisualStyleBackColor = true;
            this.cmdStatusClear.Click += new System.EventHandler(this.cmdStatusClear_Click);
            // 
            // cmdSend
            // 
            this.cmdSend.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cmdSend.Location = new System.Drawing.Point(738, 258);
            this.cmdSend.Name = "cmdSend";
            this.cmdSend.Size = new System.Drawing.Size(116, 35);
            this.cmdSend.TabIndex = 31;
            this.cmdSend.Text = "送\u3000信";
            this.cmdSend.UseVisualStyleBackColor = true;
            this.cmdSend.Click += new System.EventHandler(this.cmdSend_Click);
            // 
            // chkIsMultiConnect
            // 
            this.chkIsMultiConnect.AutoSize = true;
            this.chkIsMultiConnect.Location = new System.Drawing.Point(352, 51);
            this.chkIsMultiConnect.Name = "chkIsMultiConnect";
            this.chkIsMultiConnect.Size = new System.Drawing.Size(171, 20);
            this.chkIsMultiConnect.TabIndex = 21;
            this.chkIsMultiConnect.Text = "複数接続を許可する";
            this.chkIsMultiConnect.UseVisualStyleBackColor = true;
            // 
            // TcpClientTester
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(866, 697);
            this.Controls.Add(this.cmdSend);
            this.Controls.Add(this.cmdStatusClear);
            this.Controls.Add(this.cmdConfig);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.dgvList);
            this.Controls.Add(this.cmdStop);
            this.Controls.Add(this.txtStatus);
            this.Controls.Add(this.cmdStart);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label6);
            this.Controls.Add(this.label1);
            this.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4);
            this.Name = "TcpClientTester";
            this.Text = "TCP クライアントテスター";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.TcpClientTester_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.numPort)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.dgvList)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion

        #region ステージ    
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public TcpClientTester()
        {
            // Must run first, because everything below reads or sets the controls it creates.
            InitializeComponent();

            // Starts in the idle state: address, port and multi-connect can be edited, Start is
            // enabled and Stop is disabled.
            operate(false);

            #region セル関連
            // Stays -1 when the saved IF_NUMBER matches no address index; the combo then keeps
            // whatever the binding selected.
            int iPositionStart = -1;

            //IPアドレス一覧取得
            IPAddress[] adrList = Dns.GetHostAddresses(Dns.GetHostName());

            // Any failure while filling the list shows a warning and closes the form.
            try
            {
                //値の初期化
                this.dtCbo = new System.Data.DataTable();
                // Text shown in the combo.
                this.dtCbo.Columns.Add("Address", typeof(string));
                // Index into the address array; the cast to int in start_Server and FormClosing
                // depends on this column type.
                this.dtCbo.Columns.Add("Index", typeof(int));

                // The position in the address array is the interface number. For example, with
                // three addresses and IF_NUMBER 1, the second address is preselected.
                for (int i = 0; i < adrList.Length; i++)
                {
                    if (i == Properties.Settings.Default.IF_NUMBER)
                    {
                        iPositionStart = i;
                    }
                    this.dtCbo.Rows.Add(adrList[i].ToString(), i);
                }

                // The columns are set after binding, so SelectedValue returns the int Index and
                // not the row itself.
                this.cboIP.DataSource = this.dtCbo;
                this.cboIP.ValueMember = "Index";
                this.cboIP.DisplayMember = "Address";

                if (iPositionStart != -1)
                {
                    // Restores the interface saved on closing.
                    this.cboIP.SelectedValue = iPositionStart;
                }

            }
            catch
            {
                // Shown when the address list could not be built; the form then closes.
                MessageBox.Show("このコンピュータに、IPインタフェースが見つかりません。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
            }

            //テーブル
            try
            {
                // Grid size comes from settings; values the grid rejects land in the catch below.
                this.dgvList.RowCount = Properties.Settings.Default.MAX_ROW;
                this.dgvList.ColumnCount = Properties.Settings.Default.MAX_COLUMN;

                // Narrow 35-pixel columns fit a two-digit hex byte; headers are numbered from 1.
                for (int i = 0; i < this.dgvList.ColumnCount; i++)
                {
                    this.dgvList.Columns[i].Width = 35;
                    this.dgvList.Columns[i].HeaderText = (i + 1).ToString();
                }

                // pasteData writes from the current cell and does nothing when the current cell is
                // null. Setting the top-left cell makes the restored data start at row 0, column
                // 0.
                this.dgvList.CurrentCell = this.dgvList.Rows[0].Cells[0];
            }
            catch
            {
                // Shown when the configured grid size could not be applied.
                MessageBox.Show("コンフィグファイル上の、最大行数・最大列数の指定が大きすぎます。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                Close();
            }
            #endregion

            // The saved port has to lie in numPort's 0 to 65535 range.
            this.numPort.Value = Properties.Settings.Default.TCP_PORT;

            // Must be read before soc_Cli is allocated below.
            this.iMaxClientSocket = Properties.Settings.Default.MAX_CLIENT_SOCKET;

            // This restores the grid text saved on closing. It is in the same tab and newline
            // format that pasteData reads.
            pasteData(Properties.Settings.Default.RESULT_DATA);

            // Every slot starts null, and ClientSocketManagement treats a null slot as free.
            this.soc_Cli = new Socket[this.iMaxClientSocket];

            // IS_START_FORMLOAD is saved on closing as whether Stop was enabled, so a server that
            // was running when the form closed starts again here.
            if (Properties.Settings.Default.IS_START_FORMLOAD)
            {
                start_Server();
            }
        }
        #endregion

        #region ハンドラ
        /// <summary>
        /// 開始
        /// </summary>
        private void cmdStart_Click(object sender, EventArgs e)
        {
            // Manual sending targets slot 0 only, so it is enabled only in single-connection mode.
            // This is set before start_Server and stays set even if starting fails.
            this.cmdSend.Enabled = !this.chkIsMultiConnect.Checked;
            start_Server();
        }

        /// <summary>
        /// 停止
        /// </summary>
        private void cmdStop_Click(object sender, EventArgs e)
        {
            // Closes every stored client. Receives still pending end in rec_Data, whose
            // ObjectDisposedException branch returns without logging. Slots are not reset to null;
            // ClientSocketManagement reuses any slot whose socket is no longer connected.
            if (soc_Cli != null)
            {
                for (int i = 0; i < soc_Cli.Length; i++)
                {
                    if (soc_Cli[i] != null)
                    {
                        soc_Cli[i].Close();
                    }
                }
            }
            // In single-connection mode the listener may already be closed by rec_Connect.
            soc_Srv.Close();

            // Back to the idle state, so settings can be edited and Start pressed again.
            operate(false);

            //メッセージ
            execRootThread(CallbackAction.AddLogString, null, "サービスを停止しました。");
        }

        /// <summary>
        /// 設定解除
        /// </summary>
        private void operate(bool bStarted)
        {
            // True while running locks address, port, multi-connect and Start, and enables Stop.
            // FormClosing reads Stop's enabled state as the saved running flag.
            this.numPort.Enabled = !bStarted;
            this.cboIP.Enabled = !bStarted;
            this.chkIsMultiConnect.Enabled = !bStarted;
            this.cmdStart.Enabled = !bStarted;
            this.cmdStop.Enabled = bStarted;
        }

        /// <summary>
        /// 終了イベント
        /// </summary>
        private void TcpClientTester_FormClosing(object sender, FormClosingEventArgs e)
        {
            // Each cell is written followed by a tab, and a row ends with CRLF at its first null
            // cell or after its last column. Saving stops at the first row whose first cell is
            // null. For example, "01","02",null becomes "01\t02\t\r\n".
            string sJoin = "";
            // Each row is written as tab-ended cells and a CRLF; the loop stops at the first row
            // whose first cell is null.
            for (int i = 0; i < this.dgvList.RowCount; i++)
            {
                // Rows after the first row with an empty first cell are not saved, even if they
                // hold data.
                if (this.dgvList.Rows[i].Cells[0].Value == null)
                {
                    break;
                }
                // j runs one past the last column so a full row still gets its CRLF. For example,
                // with 3 columns, "01","02","03" becomes "01\t02\t03\t\r\n".
                for (int j = 0; j <= this.dgvList.ColumnCount; j++)
                {
                    if (j < this.dgvList.ColumnCount && this.dgvList.Rows[i].Cells[j].Value != null)
                    {
                        sJoin += this.dgvList.Rows[i].Cells[j].Value.ToString() + "\t";
                    }
                    else
                    {
                        sJoin += "\r\n";
                        break;
                    }
                }
            }

            // These settings are read back by the constructor on the next launch.
            Properties.Settings.Default.TCP_PORT = (int)this.numPort.Value;
            // SelectedValue is the Index column value, an int.
            Properties.Settings.Default.IF_NUMBER = (int)this.cboIP.SelectedValue;
            Properties.Settings.Default.RESULT_DATA = sJoin;
            // Stop is enabled only while the server runs, so this records whether to start
            // automatically next time.
            Properties.Settings.Default.IS_START_FORMLOAD = this.cmdStop.Enabled;

            // Persists the values so the next launch can read them.
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// グリット描画イベント
        /// </summary>
        private void dgvList_CellPainting(object sender, DataGridViewCellPaintingEventArgs e)
        {
            // Handles only row header cells (column index -1) of data rows, so they show row
            // numbers.
            if (e.ColumnIndex < 0 && e.RowIndex >= 0)
            {
                // Paints the default header first, so the number is drawn on top of it.
                e.Paint(e.ClipBounds, DataGridViewPaintParts.All);

                Rectangle rectIndex = e.CellBounds;
                // Shrinks the rectangle by 2 pixels on every side, so the number stays clear of
                // the header border.
                rectIndex.Inflate(-2, -2);
                TextRenderer.DrawText(e.Graphics,
                                       (e.RowIndex + 1).ToString(),
                                       e.CellStyle.Font,
                                       rectIndex,
                                       e.CellStyle.ForeColor, TextFormatFlags.Right | TextFormatFlags.VerticalCenter);
                // Stops the grid from painting the header again over the number.
                e.Handled = true;
            }
        }

        /// <summary>
        /// KeyDown
        /// </summary>
        private void dgvList_KeyDown(object sender, KeyEventArgs e)
        {
            // Pastes clipboard text starting at the current cell.
            if (e.Control && e.KeyCode == Keys.V)
            {//ペースト
                pasteData(Clipboard.GetText());
            }
            // Setting the cells to null fires CellValueChanged, which returns early for null.
            if (e.KeyCode == Keys.Delete)
            {//選択セルのクリア
                for (int i = 0; i < this.dgvList.SelectedCells.Count; i++)
                {
                    this.dgvList.SelectedCells[i].Value = null;
                }
            }
            // Ctrl+Right moves to the first empty cell at or right of the current one in the same
            // row. For example, from column 0 with "01","02",null it lands on column 2; on an
            // empty cell it stays where it is.
            if (e.Control && e.KeyCode == Keys.Right)
            {
                int iPosition = this.dgvList.CurrentCell.ColumnIndex;
                for (; iPosition < this.dgvList.ColumnCount; iPosition++)
                {
                    if (this.dgvList.Rows[this.dgvList.CurrentCell.RowIndex].Cells[iPosition].Value == null
                        ||
                    this.dgvList.Rows[this.dgvList.CurrentCell.RowIndex].Cells[iPosition].Value.ToString().Length == 0)
                    {
                        break;
                    }
                }

                // A row with no empty cell stops at the last column and does not run past the end.
                if (iPosition >= this.dgvList.ColumnCount)
                {
                    iPosition = this.dgvList.ColumnCount - 1;
                }

                this.dgvList.CurrentCell = this.dgvList.Rows[this.dgvList.CurrentCell.RowIndex].Cells[iPosition];
                // Marks the key as handled, so the grid's own Ctrl+Right move does not also run.
                e.SuppressKeyPress = true;
            }
            // Ctrl+Down moves to the first row, at or below the current one, whose first cell is
            // empty, and keeps the current column. This finds the next free row for entering data.
            if (e.Control && e.KeyCode == Keys.Down)
            {
                int iPosition = this.dgvList.CurrentCell.RowIndex;
                for (; iPosition < this.dgvList.RowCount; iPosition++)
                {
                    if (this.dgvList.Rows[iPosition].Cells[0].Value == null
                        ||
                    this.dgvList.Rows[iPosition].Cells[0].Value.ToString().Length == 0)
                    {
                        break;
                    }
                }

                // With no empty row found, it stops at the last row.
                if (iPosition >= this.dgvList.RowCount)
                {
                    iPosition = this.dgvList.RowCount - 1;
                }

                this.dgvList.CurrentCell = this.dgvList.Rows[iPosition].Cells[this.dgvList.CurrentCell.ColumnIndex];
                e.SuppressKeyPress = true;
            }
        }

        /// <summary>
        /// セル値変更
        /// </summary>
        private void dgvList_CellValueChanged(object sender, DataGridViewCellEventArgs e)
        {
            // Only data cells are checked; header cells have index -1.
            if (e.RowIndex > -1
                &&
                e.ColumnIndex > -1)
            {
                if (this.dgvList.Rows[e.RowIndex].Cells[e.ColumnIndex].Value == null)
                {
                    // Null means cleared, either by Delete or by an empty pasted item, and needs
                    // no check.
                    return;
                }
                string sVal = this.dgvList.Rows[e.RowIndex].Cells[e.ColumnIndex].Value.ToString();
                // Text that is not hex, such as "G1", throws and the cell is blanked to an empty
                // string. Any later reply for that row then stops at this cell.
                try
                {
                    //１６進数の数値に変換できること
                    Convert.ToInt16(sVal, 16);
                }
                catch
                {
                    this.dgvList.Rows[e.RowIndex].Cells[e.ColumnIndex].Value = "";
                }
            }
        }

        /// <summary>
        /// 設定画面表示
        /// </summary>
        private void cmdConfig_Click(object sender, EventArgs e)
        {
            // ShowDialog blocks this form until the settings dialog closes.
            ConfigForm form = new ConfigForm();
            form.ShowDialog();
        }

        /// <summary>
        /// ログクリア
        /// </summary>
        private void cmdStatusClear_Click(object sender, EventArgs e)
        {
            // Clears only the on-screen log; log4net output is not affected.
            this.txtStatus.Text = "";
        }

        /// <summary>
        /// 送信
        /// </summary>
        private void cmdSend_Click(object sender, EventArgs e)
        {
            // With several clients there is no single target, so manual sending is refused.
            if (this.chkIsMultiConnect.Checked)
            {
                MessageBox.Show("複数接続を受付する際は、送信先が不明なためデータ送信機能が利用できません。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            //ソケットが生成されているか
            if (this.soc_Cli[0] == null)
            {
                // Slot 0 never received a socket.
                MessageBox.Show("クライアントが接続されていません。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            //ソケットが接続しているか
            if (!this.soc_Cli[0].Connected)
            {
                // The socket in slot 0 is closed or disconnected.
                MessageBox.Show("クライアントが接続されていません。", this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Uses the same path as the automatic reply, so it also sends the current row and
            // moves to the next one.
            execRootThread(CallbackAction.SendMessageToClient, this.soc_Cli[0], null);
        }
        #endregion

        #region サーバ処理
        /// <summary>
        /// サーバ開始
        /// </summary>
        private void start_Server()
        {
            //IPアドレス取得
            IPAddress[] adrList = Dns.GetHostAddresses(Dns.GetHostName());
            // SelectedValue indexes a fresh address list that may now be shorter than when the
            // combo was filled. For example, with 2 addresses the allowed range is 0 to 1.
            if (adrList.Length <= (int)this.cboIP.SelectedValue)
            {
                MessageBox.Show("I/F番号が、システムで認識している数を超えています。"
                                        + "指定し直して下さい。\r\n"
                                        + "I/F番号の範囲は、0 ～" + (adrList.Length - 1) + " までです。"
                                        , this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }
            // Binds to the chosen address and the port from numPort.
            IPEndPoint iep = new IPEndPoint(adrList[(int)this.cboIP.SelectedValue], (int)this.numPort.Value);

            //サーバ側ソケットの生成
            soc_Srv = new Socket(iep.Address.AddressFamily, SocketType.Stream, ProtocolType.Tcp);
            // Binding can fail, for example when the port is already in use.
            try
            {
                //サーバ側ソケットの設定
                soc_Srv.Bind(iep);
                // Sets a backlog of 1000 pending connections.
                soc_Srv.Listen(1000);
            }
            catch (SocketException ex)
            {
                // A port already in use is reported, and the socket is released.
                soc_Srv.Close();
                // The SocketException text is shown, and the server stays idle.
                MessageBox.Show("サービスを開始できません。\r\n" + ex.Message, this.Text, MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return;
            }

            // Posts one accept; rec_Connect posts the next one only in multi-connect mode.
            soc_Srv.BeginAccept(new AsyncCallback(rec_Connect), soc_Srv);

            //画面
            operate(true);

            //メッセージ
            execRootThread(CallbackAction.AddLogString, null, "サーバIPアドレス：" + adrList[(int)this.cboIP.SelectedValue].ToString() + " で、サービスを開始しました。");
        }

        /// <summary>
        /// 非同期接続受付
        /// </summary>
        private void rec_Connect(IAsyncResult ar)
        {
            // The listener passed as state to BeginAccept.
            Socket listener = (Socket)ar.AsyncState;
            Socket soc;

            try
            {
                // Throws once the listener is closed, for example by Stop; the catch then ends
                // this accept chain without logging.
                soc = listener.EndAccept(ar);

                // ClientSoc carries the socket, the receive buffer and the growing stream of
                // received bytes from one rec_Data call to the next.
                ClientSoc clientSoc = new ClientSoc(soc);
                //受信を開始する
                soc.BeginReceive(clientSoc.ReceiveBuffer, 0, clientSoc.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(rec_Data), clientSoc);
            }
            catch
            {
                // No client was accepted, so nothing is logged or stored.
                return;
            }

            //メッセージ
            execRootThread(CallbackAction.AddLogString, null, "クライアント： " + ((IPEndPoint)soc.RemoteEndPoint).Address.ToString() + "からの接続を受付けました。");

            //ソケット管理
            execRootThread(CallbackAction.ClientSocketManagement, soc, null);

            // The checkbox is disabled while running, so its value is fixed for the life of this
            // listener.
            if (this.chkIsMultiConnect.Checked)
            {//複数接続登録可の場合は、再接続を受付
                // Re-arms accept so the next client can connect.
                listener.BeginAccept(new AsyncCallback(rec_Connect), listener);
            }
            else
            {
                // In single-connection mode no further clients are accepted; rec_Data calls
                // start_Server again after this client disconnects.
                listener.Close();
            }
        }

        /// <summary>
        /// データ受信処理
        /// </summary>
        private void rec_Data(IAsyncResult ar)
        {
            // The ClientSoc given to BeginReceive.
            ClientSoc clientSoc = (ClientSoc)ar.AsyncState;
            byte[] DataBuff = null;

            // Zero or less is treated below as a disconnect.
            int recSize = 0;
            try
            {
                //受信したサイズを取得する
                recSize = clientSoc.Socket.EndReceive(ar);
            }
            catch (ObjectDisposedException)
            {
                //サーバを停止でここにくる
                return;
            }
            catch (Exception)
            {
                // Any other receive error is handled like a normal disconnect.
                recSize = 0;
            }

            // EndReceive returns 0 when the peer closes the connection.
            if (recSize <= 0)
            {//切断動作
                //メッセージ
                execRootThread(CallbackAction.AddLogString, null, "クライアント： " + ((IPEndPoint)clientSoc.Socket.RemoteEndPoint).Address.ToString() + "から切断されました。");
                clientSoc.Socket.Close();

                // In single-connection mode a new listener is started so the next client can
                // connect.
                if (!this.chkIsMultiConnect.Checked)
                {
                    start_Server();
                }

                return;
            }


            //受信したデータを蓄積する
            clientSoc.ReceivedData.Write(clientSoc.ReceiveBuffer, 0, recSize);
            //まだ受信したデータが残っているかどうか調べる
            if (clientSoc.Socket.Available == 0)
            {
                //受信したデータを配列に格納
                DataBuff = clientSoc.ReceivedData.ToArray();
                //データ書き込み終了
                clientSoc.ReceivedData.Close();
                //データを格納した配列をClearする
                clientSoc.ReceivedData = new System.IO.MemoryStream();
            }

            //データが格納されているか
            if (DataBuff != null)
            {
                //メッセージ
                execRootThread(CallbackAction.AddLogString, null
                                , "クライアント： " + ((IPEndPoint)clientSoc.Socket.RemoteEndPoint).Address.ToString() + "からデータを受信しました。「" + ByteArrayUtil.GetHexStrByByteArray(DataBuff, 0, DataBuff.Length - 1) + "」"
                );

                // One reply row goes out each time received bytes are flushed with nothing more
                // pending. If a message arrives split and nothing is waiting between the parts,
                // each part is flushed alone and two rows are sent.
                execRootThread(CallbackAction.SendMessageToClient, clientSoc.Socket, null);
            }

            //受信を再開する
            try
            {
                // Each completed receive posts the next one, which keeps the read loop running
                // until disconnect.
                clientSoc.Socket.BeginReceive(clientSoc.ReceiveBuffer, 0, clientSoc.ReceiveBuffer.Length, SocketFlags.None, new AsyncCallback(rec_Data), clientSoc);
            }
            catch
            {
                //メッセージ
                execRootThread(CallbackAction.AddLogString, null, "クライアント： " + ((IPEndPoint)clientSoc.Socket.RemoteEndPoint).Address.ToString() + "から切断されました。");
                // A failed re-arm is logged as a disconnect and the socket is closed.
                clientSoc.Socket.Close();
            }
        }
        #endregion

        #region 汎用メソッド
        /// <summary>
        /// 業務処理メッセージ
        /// </summary>
        private void execRootThread(CallbackAction actCode, Socket soc, string msg)
        {
            // True on socket callback threads. Invoke runs this method again on the UI thread and
            // blocks the caller until it returns, so the grid, status box and soc_Cli are touched
            // only on the UI thread.
            if (this.InvokeRequired)
            {
                SetCallBack d = new SetCallBack(execRootThread);
                this.Invoke(d, new object[] { actCode, soc, msg });
            }
            else
            {
                switch (actCode)
                {
                    case CallbackAction.AddLogString:
                        // Written to log4net before the on-screen text is changed.
                        logger.Debug(msg);

                        // The newest entry goes first, before the existing text.
                        string s = System.DateTime.Now.ToString() + "  :" + msg + "\r\n" + this.txtStatus.Text;
                        // When the text is too long, it is cut to MaxLength from the start, so the
                        // oldest text at the end is dropped.
                        if (s.Length > this.txtStatus.MaxLength)
                        {
                            s = s.Substring(0, this.txtStatus.MaxLength);
                        }
                        this.txtStatus.Text = s;
                        break;

                    case CallbackAction.ClientSocketManagement:
                        // The first slot that is null or no longer connected is used. For example,
                        // with 2 slots where slot 0 is connected and slot 1 is null, slot 1 is
                        // used.
                        int iPosition = -1;
                        for (int i = 0; i < this.iMaxClientSocket; i++)
                        {
                            if (this.soc_Cli[i] == null)
                            {//割り当てできそうなソケットのポジションを記憶
                                iPosition = i;
                                break;
                            }
                            else
                            {
                                if (!this.soc_Cli[i].Connected)
                                {//割り当てできそうなソケットのポジションを記憶
                                    iPosition = i;
                                    break;
                                }
                            }
                        }
                        if (iPosition != -1)
                        {//割りあて可能
                            this.soc_Cli[iPosition] = soc;
                        }
                        else
                        {//接続エラー切断
                            // With every slot taken, the new connection is closed and the limit is
                            // logged.
                            soc.Close();
                            execRootThread(CallbackAction.AddLogString, null, "クライアントソケットの割り当て最大数「" + this.iMaxClientSocket.ToString() + "」を超えました");
                        }
                        break;

                    case CallbackAction.SendMessageToClient:
                        // Stays at ColumnCount, meaning the whole row, when no empty cell is
                        // found.
                        int iEnd = this.dgvList.ColumnCount;
                        // The current cell's row is the reply that goes out.
                        int iCurrentRow = this.dgvList.CurrentCell.RowIndex;
                        // Refuses on the last row because the move below needs a next row. For
                        // example, with 100 rows and the current row at 99, nothing is sent.
                        if (iCurrentRow + 1 >= this.dgvList.RowCount)
                        {//最大行を超えた場合は、送信しない
                            execRootThread(CallbackAction.AddLogString, null, "スプレッドシートの最大行を超えました。これ以上データを送信できません。");
                            return;
                        }
                        // The reply bytes are the cells from column 0 up to the first null or
                        // blank cell, or the whole row when it has none. For example, cells
                        // "01","A0","" give 2 bytes. A blank first cell means nothing is sent.
                        for (int i = 0; i < this.dgvList.ColumnCount; i++)
                        {
                            if (this.dgvList.Rows[iCurrentRow].Cells[i].Value == null)
                            {
                                iEnd = i;
                                break;
                            }
                            else
                            {
                                if (this.dgvList.Rows[iCurrentRow].Cells[i].Value.ToString().Trim().Length == 0)
                                {
                                    iEnd = i;
                                    break;
                                }
                            }
                        }
                        // A blank first cell means there is no reply for this row, and the current
                        // row does not move.
                        if (iEnd == 0)
                        {
                            execRootThread(CallbackAction.AddLogString, null, "返信データがありません。");
                            return;
                        }

                        // One byte for each cell, converted from its trimmed hex text.
                        byte[] btSendData = new byte[iEnd];
                        for (int i = 0; i < iEnd; i++)
                        {
                            //バイトデータに変換 
                            btSendData[i] = ByteArrayUtil.GetByteByHexStr(this.dgvList.Rows[iCurrentRow].Cells[i].Value.ToString().Trim());
                        }

                        //データを送信する
                        soc.Send(btSendData);
                        //メッセージ
                        execRootThread(CallbackAction.AddLogString, null
                                       , "クライアント： " + ((IPEndPoint)soc.RemoteEndPoint).Address.ToString() + "へ、データを送信しました。「" + ByteArrayUtil.GetHexStrByByteArray(btSendData, 0, iEnd - 1) + "」"
                        );

                        // Moving to the next row's first cell makes each trigger send the
                        // following row, so rows go out one by one in order.
                        iCurrentRow++;
                        this.dgvList.CurrentCell = this.dgvList.Rows[iCurrentRow].Cells[0];
                        break;
                }

            }
        }

        /// <summary>
        /// ペースト処理
        /// </summary>
        /// <param name="sData"></param>
        private void pasteData(string sData)
        {
            // With no current cell there is no anchor, so nothing is written.
            if (this.dgvList.CurrentCell == null)
            {
                return;
            }

            // The anchor is the top-left cell of the paste; each line fills one row starting at
            // this column.
            int iRowPosition = this.dgvList.CurrentCell.RowIndex;
            int iColumnPosition = this.dgvList.CurrentCell.ColumnIndex;

            // クリップボードの値
            if (string.IsNullOrEmpty(sData)) return;

            // 改行を統一：\r\n or \r ⇒ \n
            sData = sData.Replace("\r\n", "\n");
            // After CRLF becomes LF, a lone CR also becomes LF, so "01\r02\r\n03" splits into
            // three lines.
            sData = sData.Replace('\r', '\n');

            // 行ごとに分割し、1行ずつ処理
            foreach (string line in sData.Split('\n'))
            {
                // タブ・ハイフン・コロン・空白区切りで分割
                string wl = line.Replace("-", "\t").Replace(":", "\t").Replace(" ", "\t");
                // Hyphen, colon and space also separate items, so "01-02:03 04" gives four items;
                // doubled separators make empty items that clear cells.
                string[] lineItems = wl.Split('\t');

                // Empty lines, such as the one after a trailing newline, are skipped without using
                // up a row.
                if (lineItems.Length == 1 && lineItems[0].Length == 0)
                {
                    continue;
                }

                // グリッドに値を代入
                if (iRowPosition >= this.dgvList.RowCount)
                {//最大行を超えた場合は、処理しない
                    // Lines past the last row are dropped.
                    break;
                }

                // Gets the row that this line fills.
                DataGridViewRow row = this.dgvList.Rows[iRowPosition];

                // Items run from the anchor column to the right. For example, with the anchor at
                // column 30 in a 32-column grid, only the first 2 of 4 items are written.
                for (int index = iColumnPosition; index < lineItems.Length + iColumnPosition; index++)
                {
                    if (index >= this.dgvList.ColumnCount)
                    {//最大列を超えた場合は、処理しない
                        break;
                    }

                    // An empty item clears the cell to null.
                    if (lineItems[index - iColumnPosition].Length == 0)
                    {
                        row.Cells[index].Value = null;
                    }
                    else
                    {
                        // Stored as text; CellValueChanged then blanks any item that is not hex.
                        row.Cells[index].Value = lineItems[index - iColumnPosition];
                    }
                }
                // The next non-empty line fills the next row, starting at the same anchor column.
                iRowPosition++;
            }
        }
        #endregion
    }
}
