using System;
using System.Drawing;
using System.IO.Ports;
using System.Windows.Forms;

namespace EPCoinAcceptor
{
	/// <summary>
	/// The MDB (Multi-Drop Bus) validator: the settings dialog and the serial link to the coin
	/// changer and the bill validator, through an RS-232 MDB interface that adds the bus's mode bit
	/// and checksum. One form serves both, so it outlives the dialog.
	/// </summary>
	public class frmMDB : Form
	{
		// MDB commands: COIN TYPE and BILL TYPE with their enable bytes, and the two POLLs
		private static readonly byte[] COIN_ENABLE = { 0x0C, 0xFF, 0xFF, 0x00, 0x00 };
		private static readonly byte[] COIN_DISABLE = { 0x0C, 0x00, 0x00, 0x00, 0x00 };
		private static readonly byte[] BILL_ENABLE = { 0x34, 0xFF, 0xFF, 0x00, 0x00 };
		private static readonly byte[] BILL_DISABLE = { 0x34, 0x00, 0x00, 0x00, 0x00 };
		private static readonly byte[] COIN_POLL = { 0x0B };
		private static readonly byte[] BILL_POLL = { 0x33 };

		/// <summary>Until it is set, a close other than the end of the dialog only hides the form.</summary>
		public bool bCanClose = false;

		private CoinSetting objSetting = null;
		private bool bPollCoin = true;		// the device that the last or next poll is for
		private bool bPolled = false;		// a poll waits for its reply

		private System.ComponentModel.IContainer components = null;
		private SerialPort serialPort;
		private Timer timerPoll;
		private NumericUpDown numPort;
		private TextBox txtSettings;
		private NumericUpDown[] numCoins;
		private NumericUpDown[] numBills;
		private Button btnOK;
		private Button btnCancel;

		public frmMDB()
		{
			InitializeComponent();
		}

		public void LoadData(CoinSetting setting)
		{
			objSetting = setting;
			numPort.Value = setting.port;
			txtSettings.Text = setting.settings;
			for (int i = 0; i < numCoins.Length; i++)
			{
				numCoins[i].Value = setting.coinValues[i];
			}
			for (int i = 0; i < numBills.Length; i++)
			{
				numBills[i].Value = setting.billValues[i];
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			objSetting.port = (short)numPort.Value;
			objSetting.settings = txtSettings.Text;
			for (int i = 0; i < numCoins.Length; i++)
			{
				objSetting.coinValues[i] = (short)numCoins[i].Value;
			}
			for (int i = 0; i < numBills.Length; i++)
			{
				objSetting.billValues[i] = (short)numBills[i].Value;
			}
			this.DialogResult = DialogResult.OK;
		}

		private void frmMDB_FormClosing(object sender, FormClosingEventArgs e)
		{
			if (!bCanClose && !this.Modal)
			{
				e.Cancel = true;
				this.Hide();
			}
		}

		/// <summary>
		/// Mono disables the open forms while a dialog shows, and this one too when it was shown
		/// before, so the dialog enables itself.
		/// </summary>
		protected override void OnVisibleChanged(EventArgs e)
		{
			if (this.Visible && this.Modal)
				this.Enabled = true;
			base.OnVisibleChanged(e);
		}

		/// <summary>
		/// Port settings as "9600,n,8,1": baud, parity (n, o, e, m or s), data bits, stop bits (1, 2
		/// or 1.5).
		/// </summary>
		private void SetPortSettings(string settings)
		{
			string[] parts = settings.Split(',');
			if (parts.Length != 4)
				throw new FormatException("Port settings: " + settings);
			int parity = Array.IndexOf(new string[] { "n", "o", "e", "m", "s" }, parts[1].Trim().ToLower());
			int stopBits = Array.IndexOf(new string[] { "1", "2", "1.5" }, parts[3].Trim()) + 1;
			if (parity < 0 || stopBits < 1)
				throw new FormatException("Port settings: " + settings);
			serialPort.BaudRate = int.Parse(parts[0]);
			serialPort.Parity = (Parity)parity;
			serialPort.DataBits = int.Parse(parts[2]);
			serialPort.StopBits = (StopBits)stopBits;
		}

		/// <summary>
		/// Opens the port, enables the coin changer and the bill validator and starts polling. False,
		/// with the port closed, when the port can't be opened or the settings can't be read.
		/// </summary>
		public bool OpenPort()
		{
			try
			{
				SetPortSettings(objSetting.settings);
				serialPort.PortName = "COM" + objSetting.port;
				serialPort.Open();
				serialPort.Write(COIN_ENABLE, 0, COIN_ENABLE.Length);
				serialPort.Write(BILL_ENABLE, 0, BILL_ENABLE.Length);
			}
			catch (Exception)
			{
				serialPort.Close();
				return false;
			}
			bPollCoin = true;
			bPolled = false;
			timerPoll.Start();
			return true;
		}

		public void ClosePort()
		{
			timerPoll.Stop();
			if (serialPort.IsOpen)
			{
				serialPort.Write(COIN_DISABLE, 0, COIN_DISABLE.Length);
				serialPort.Write(BILL_DISABLE, 0, BILL_DISABLE.Length);
				serialPort.Close();
			}
		}

		/// <summary>
		/// Reads the reply to the last poll as that device's reply, then polls the other device.
		/// </summary>
		private void timerPoll_Tick(object sender, EventArgs e)
		{
			if (bPolled)
			{
				byte[] reply = new byte[serialPort.BytesToRead];
				int count = serialPort.Read(reply, 0, reply.Length);
				if (bPollCoin)
					DecodeCoinReply(reply, count);
				else
					DecodeBillReply(reply, count);
				bPollCoin = !bPollCoin;
			}
			byte[] poll = bPollCoin ? COIN_POLL : BILL_POLL;
			serialPort.Write(poll, 0, poll.Length);
			bPolled = true;
		}

		/// <summary>
		/// 01yyxxxx and a byte of the coins in the tube: a coin of type xxxx deposited with routing
		/// yy; 11 is returned and adds nothing. Other bytes (ACK, status) are skipped.
		/// </summary>
		private void DecodeCoinReply(byte[] reply, int count)
		{
			for (int i = 0; i < count; i++)
			{
				if ((reply[i] & 0xC0) == 0x40)
				{
					if ((reply[i] & 0x30) != 0x30)
						objSetting.InsertCoinValue((short)(reply[i] & 0x0F));
					i++;
				}
			}
		}

		/// <summary>
		/// 1yyyxxxx: a bill of type xxxx with routing yyy; only 000 (stacked) adds its value. Other
		/// bytes are skipped.
		/// </summary>
		private void DecodeBillReply(byte[] reply, int count)
		{
			for (int i = 0; i < count; i++)
			{
				if ((reply[i] & 0xF0) == 0x80)
					objSetting.InsertBillValue((short)(reply[i] & 0x0F));
			}
		}

		#region Windows Form Designer generated code
		protected override void Dispose(bool disposing)
		{
			if (disposing && components != null)
				components.Dispose();
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			this.serialPort = new SerialPort(this.components);
			this.timerPoll = new Timer(this.components);
			this.SuspendLayout();
			// 
			// timerPoll
			// 
			this.timerPoll.Interval = 100;
			this.timerPoll.Tick += new EventHandler(this.timerPoll_Tick);
			// 
			// fields
			// 
			this.numPort = dlgPropCoinSetting.AddField(this, "numPort", "Port (COM)", 0, 1);
			Label lblSettings = new Label();
			lblSettings.Text = "Settings";
			lblSettings.Location = new Point(12, 42);
			lblSettings.Size = new Size(80, 20);
			this.txtSettings = new TextBox();
			this.txtSettings.Name = "txtSettings";
			this.txtSettings.Location = new Point(100, 40);
			this.txtSettings.Size = new Size(100, 20);
			this.Controls.Add(lblSettings);
			this.Controls.Add(this.txtSettings);
			this.numCoins = new NumericUpDown[6];
			for (int i = 0; i < numCoins.Length; i++)
			{
				this.numCoins[i] = dlgPropCoinSetting.AddField(this, "numCoin" + (i + 1), "Coin " + (i + 1), i + 2, 0);
			}
			this.numBills = new NumericUpDown[5];
			for (int i = 0; i < numBills.Length; i++)
			{
				this.numBills[i] = dlgPropCoinSetting.AddField(this, "numBill" + (i + 1), "Bill " + (i + 1), i + 8, 0);
			}
			// 
			// btnOK
			// 
			this.btnOK = new Button();
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Location = new Point(12, 382);
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel = new Button();
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(125, 382);
			// 
			// frmMDB
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(214, 418);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "frmMDB";
			this.ShowInTaskbar = false;
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "MDB validator settings";
			this.FormClosing += new FormClosingEventHandler(this.frmMDB_FormClosing);
			this.ResumeLayout(false);
		}
		#endregion
	}
}
