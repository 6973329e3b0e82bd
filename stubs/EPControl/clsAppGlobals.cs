// Stand-in for the globals of EPControl, the host's library: run mode, UI texts, the task loader,
// error reporting, the device-monitor list and modal dialogs.
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace EPControl
{
	/// <summary>Loads the task for an action; the first argument is true when it is not a task.</summary>
	public delegate clsTask LoadEventHandler(bool bNotTask, int actionID);

	public class clsUIMessages : IUIText
	{
		public readonly string[] Texts;

		public clsUIMessages(params string[] texts)
		{
			Texts = texts;
		}
	}

	/// <summary>Gives the text of a list in the host's language; here the text as it is.</summary>
	public class clsUIText
	{
		public string GetText(clsUIMessages messages, ushort index)
		{
			return messages.Texts[index];
		}
	}

	public class ep
	{
		/// <summary>The host's component categories.</summary>
		public static clsUIMessages objCtrlTypes = new clsUIMessages("Controls", "Data", "Multimedia", "Communication", "Devices");
	}

	public class clsAppGlobals
	{
		public static bool RunMode;
		public static clsUIText objUIText = new clsUIText();
		public static LoadEventHandler OnLoadEventHandler;
		/// <summary>The devices whose health the host shows.</summary>
		public static readonly List<IHealthMonitor> DeviceMonitors = new List<IHealthMonitor>();

		public static void NotifyException(object sender, Exception err)
		{
			Console.Error.WriteLine(sender + ": " + err);
		}

		public static void RegisterDeviceMonitor(IHealthMonitor monitor)
		{
			if (!DeviceMonitors.Contains(monitor))
				DeviceMonitors.Add(monitor);
		}

		public static void UnregisterDeviceMonitor(IHealthMonitor monitor)
		{
			DeviceMonitors.Remove(monitor);
		}

		public static DialogResult ShowModule(Form form, Form owner)
		{
			return form.ShowDialog(owner);
		}
	}
}
