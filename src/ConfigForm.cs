/*
 * Lets the user edit four integer settings (maximum connections, rows, columns and receive buffer
 * size) through spinners whose ranges are fixed in InitializeComponent. The constructor builds the
 * controls and then loads each spinner from Properties.Settings.Default, replacing the designer's
 * value of 1. OK saves in its Click handler and closes the dialog with DialogResult.OK. Cancel, or
 * Escape through CancelButton, closes it with DialogResult.Cancel and leaves the settings
 * untouched.
 */
using System;
using System.Windows.Forms;

namespace TcpClientTester
{
    /// <summary>
    /// 設定画面：メイン画面に入力欄のない設定値を編集します。
    /// </summary>
    public class ConfigForm : Form
    {
        #region フィールド
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.NumericUpDown numMaxClientSocket;
        private System.Windows.Forms.NumericUpDown numMaxRow;
        private System.Windows.Forms.NumericUpDown numMaxColumn;
        private System.Windows.Forms.NumericUpDown numBufferSize;
        private System.Windows.Forms.Button cmdOK;
        private System.Windows.Forms.Button cmdCancel;
        #endregion

        #region 画面定義
        /// <summary>
        /// 使用中のリソースをすべてクリーンアップします。
        /// </summary>
        protected override void Dispose(bool disposing)
        {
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
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.numMaxClientSocket = new System.Windows.Forms.NumericUpDown();
            this.numMaxRow = new System.Windows.Forms.NumericUpDown();
            this.numMaxColumn = new System.Windows.Forms.NumericUpDown();
            this.numBufferSize = new System.Windows.Forms.NumericUpDown();
            this.cmdOK = new System.Windows.Forms.Button();
            this.cmdCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxClientSocket)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxRow)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxColumn)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBufferSize)).BeginInit();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label1.Location = new System.Drawing.Point(12, 15);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(220, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "最大接続数：";
            this.label1.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numMaxClientSocket
            // 
            this.numMaxClientSocket.Location = new System.Drawing.Point(238, 14);
            this.numMaxClientSocket.Maximum = new decimal(new int[] {
            1000,
            0,
            0,
            0});
            this.numMaxClientSocket.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMaxClientSocket.Name = "numMaxClientSocket";
            this.numMaxClientSocket.Size = new System.Drawing.Size(120, 23);
            this.numMaxClientSocket.TabIndex = 1;
            this.numMaxClientSocket.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label2
            // 
            this.label2.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label2.Location = new System.Drawing.Point(12, 45);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(220, 20);
            this.label2.TabIndex = 2;
            this.label2.Text = "最大行数：";
            this.label2.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numMaxRow
            // 
            this.numMaxRow.Location = new System.Drawing.Point(238, 44);
            this.numMaxRow.Maximum = new decimal(new int[] {
            100000,
            0,
            0,
            0});
            this.numMaxRow.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMaxRow.Name = "numMaxRow";
            this.numMaxRow.Size = new System.Drawing.Size(120, 23);
            this.numMaxRow.TabIndex = 3;
            this.numMaxRow.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label3
            // 
            this.label3.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label3.Location = new System.Drawing.Point(12, 75);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(220, 20);
            this.label3.TabIndex = 4;
            this.label3.Text = "最大列数：";
            this.label3.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numMaxColumn
            // 
            this.numMaxColumn.Location = new System.Drawing.Point(238, 74);
            // The grid's columns share a total fill weight of 65535, 100 each.
            this.numMaxColumn.Maximum = new decimal(new int[] {
            655,
            0,
            0,
            0});
            this.numMaxColumn.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numMaxColumn.Name = "numMaxColumn";
            this.numMaxColumn.Size = new System.Drawing.Size(120, 23);
            this.numMaxColumn.TabIndex = 5;
            this.numMaxColumn.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // label4
            // 
            this.label4.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.label4.Location = new System.Drawing.Point(12, 105);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(220, 20);
            this.label4.TabIndex = 6;
            this.label4.Text = "受信バッファサイズ：";
            this.label4.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // numBufferSize
            // 
            this.numBufferSize.Location = new System.Drawing.Point(238, 104);
            this.numBufferSize.Maximum = new decimal(new int[] {
            1048576,
            0,
            0,
            0});
            this.numBufferSize.Minimum = new decimal(new int[] {
            1,
            0,
            0,
            0});
            this.numBufferSize.Name = "numBufferSize";
            this.numBufferSize.Size = new System.Drawing.Size(120, 23);
            this.numBufferSize.TabIndex = 7;
            this.numBufferSize.Value = new decimal(new int[] {
            1,
            0,
            0,
            0});
            // 
            // cmdOK
            // 
            this.cmdOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.cmdOK.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cmdOK.Location = new System.Drawing.Point(120, 145);
            this.cmdOK.Name = "cmdOK";
            this.cmdOK.Size = new System.Drawing.Size(116, 35);
            this.cmdOK.TabIndex = 8;
            this.cmdOK.Text = "Ｏ Ｋ";
            this.cmdOK.UseVisualStyleBackColor = true;
            this.cmdOK.Click += new System.EventHandler(this.cmdOK_Click);
            // 
            // cmdCancel
            // 
            this.cmdCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.cmdCancel.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.cmdCancel.Location = new System.Drawing.Point(242, 145);
            this.cmdCancel.Name = "cmdCancel";
            this.cmdCancel.Size = new System.Drawing.Size(116, 35);
            this.cmdCancel.TabIndex = 9;
            this.cmdCancel.Text = "キャンセル";
            this.cmdCancel.UseVisualStyleBackColor = true;
            // 
            // ConfigForm
            // 
            this.AcceptButton = this.cmdOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.cmdCancel;
            this.ClientSize = new System.Drawing.Size(372, 192);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.numMaxClientSocket);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.numMaxRow);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.numMaxColumn);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.numBufferSize);
            this.Controls.Add(this.cmdOK);
            this.Controls.Add(this.cmdCancel);
            this.Font = new System.Drawing.Font("ＭＳ ゴシック", 12F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((byte)(128)));
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "ConfigForm";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "設定";
            ((System.ComponentModel.ISupportInitialize)(this.numMaxClientSocket)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxRow)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numMaxColumn)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numBufferSize)).EndInit();
            this.ResumeLayout(false);
        }
        #endregion

        #region ステージ
        /// <summary>
        /// コンストラクタ
        /// </summary>
        public ConfigForm()
        {
            // This must run first: it creates the spinners and sets the Minimum and Maximum that
            // the stored values below are checked against.
            InitializeComponent();

            // Setting a NumericUpDown Value outside its range throws ArgumentOutOfRangeException,
            // so a stored 0, or 2000 connections, would make the constructor fail.
            this.numMaxClientSocket.Value = Properties.Settings.Default.MAX_CLIENT_SOCKET;
            this.numMaxRow.Value = Properties.Settings.Default.MAX_ROW;
            this.numMaxColumn.Value = Properties.Settings.Default.MAX_COLUMN;
            this.numBufferSize.Value = Properties.Settings.Default.BUFFER_SIZE;
        }
        #endregion

        #region ハンドラ
        /// <summary>
        /// ＯＫ：設定を保存します。最大値は次回起動時、バッファサイズは以降の接続から有効です。
        /// </summary>
        private void cmdOK_Click(object sender, EventArgs e)
        {
            // The decimal-to-int casts cannot overflow, because the largest Maximum, 1048576, fits
            // in an int.
            Properties.Settings.Default.MAX_CLIENT_SOCKET = (int)this.numMaxClientSocket.Value;
            Properties.Settings.Default.MAX_ROW = (int)this.numMaxRow.Value;
            Properties.Settings.Default.MAX_COLUMN = (int)this.numMaxColumn.Value;
            Properties.Settings.Default.BUFFER_SIZE = (int)this.numBufferSize.Value;

            // Without Save the new values would hold only in memory for this run; ConfigFormTests
            // reloads the settings to prove they were stored.
            Properties.Settings.Default.Save();
        }
        #endregion
    }
}
