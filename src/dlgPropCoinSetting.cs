/*
 * A fixed dialog with a COM port number and six coin values. LoadData clones the given CoinSetting
 * into objData and fills the fields. OK writes the fields into objData and closes with
 * DialogResult.OK; Cancel writes nothing. The caller takes its values from objData.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace EPCoinAcceptor
{
	/// <summary>
	/// The TL4 settings dialog: the port and the six coin values. It edits a copy, objData, that
	/// the caller takes its values from when the dialog ends with OK.
	/// </summary>
	public class dlgPropCoinSetting : Form
	{
		public CoinSetting objData = null;

		private NumericUpDown numPort;
		private NumericUpDown[] numCoins;
		private Button btnOK;
		private Button btnCancel;

		public dlgPropCoinSetting()
		{
			InitializeComponent();
		}

		public void LoadData(CoinSetting setting)
		{
			// LoadData must run before the dialog is shown, or objData is null when OK is clicked.
			objData = (CoinSetting)setting.Clone();
			// NumericUpDown.Value throws when a value lies outside Minimum and Maximum, so a
			// stored port below 1 or a negative coin value fails here.
			numPort.Value = objData.port;
			for (int i = 0; i < numCoins.Length; i++)
			{
				numCoins[i].Value = objData.coinValues[i];
			}
		}

		private void btnOK_Click(object sender, EventArgs e)
		{
			// The fields' Maximum is short.MaxValue, so their values fit in a short.
			objData.port = (short)numPort.Value;
			for (int i = 0; i < numCoins.Length; i++)
			{
				objData.coinValues[i] = (short)numCoins[i].Value;
			}
			this.DialogResult = DialogResult.OK;
		}

		#region Windows Form Designer generated code
		/// <summary>A label and a number field in the row given; frmMDB lays out its fields with it too.</summary>
		internal static NumericUpDown AddField(Form form, string name, string text, int row, int min)
		{
			Label lbl = new Label();
			lbl.Text = text;
			// Rows are 28 px apart: row 0 at y 14, row 6 (the sixth coin) at y 182, above the
			// buttons at 214.
			lbl.Location = new Point(12, 14 + row * 28);
			lbl.Size = new Size(80, 20);
			NumericUpDown num = new NumericUpDown();
			num.Name = name;
			num.Minimum = min;
			num.Maximum = short.MaxValue;
			num.Location = new Point(100, 12 + row * 28);
			num.Size = new Size(100, 20);
			form.Controls.Add(lbl);
			form.Controls.Add(num);
			return num;
		}

		private void InitializeComponent()
		{
			this.SuspendLayout();
			this.numPort = AddField(this, "numPort", "Port (COM)", 0, 1);
			this.numCoins = new NumericUpDown[6];
			for (int i = 0; i < numCoins.Length; i++)
			{
				this.numCoins[i] = AddField(this, "numCoin" + (i + 1), "Coin " + (i + 1), i + 1, 0);
			}
			// 
			// btnOK
			// 
			this.btnOK = new Button();
			this.btnOK.Name = "btnOK";
			this.btnOK.Text = "OK";
			this.btnOK.Location = new Point(12, 214);
			this.btnOK.Click += new EventHandler(this.btnOK_Click);
			// 
			// btnCancel
			// 
			this.btnCancel = new Button();
			this.btnCancel.Name = "btnCancel";
			this.btnCancel.Text = "Cancel";
			this.btnCancel.DialogResult = DialogResult.Cancel;
			this.btnCancel.Location = new Point(125, 214);
			// 
			// dlgPropCoinSetting
			// 
			this.AcceptButton = this.btnOK;
			this.CancelButton = this.btnCancel;
			this.ClientSize = new Size(214, 250);
			this.Controls.Add(this.btnOK);
			this.Controls.Add(this.btnCancel);
			this.FormBorderStyle = FormBorderStyle.FixedDialog;
			this.MaximizeBox = false;
			this.MinimizeBox = false;
			this.Name = "dlgPropCoinSetting";
			this.StartPosition = FormStartPosition.CenterParent;
			this.Text = "Coin validator settings";
			this.ResumeLayout(false);
		}
		#endregion
	}
}
