// The host's part, and no more: the visual programming host that loads performers is not here, so
// this program creates the CoinAcceptor as the host does, prints what it says of itself, and runs
// its jobs from commands typed on standard input, one a line (see the README).
using System;
using System.Globalization;
using System.IO;
using System.Runtime.Serialization.Formatters.Binary;
using System.Threading;
using System.Windows.Forms;
using EPControl;

namespace EPCoinAcceptor.Example
{
	static class Program
	{
		/// <summary>
		/// The one performer; perf and props below hold the same object, so its IPerformer and
		/// IProperties members can be called through those interfaces.
		/// </summary>
		static CoinAcceptor performer;
		static IPerformer perf;
		static IProperties props;

		[STAThread]
		static void Main(string[] args)
		{
			clsAppGlobals.RunMode = true;
			// With a file name as argument, the performer is read back from a file written by the
			// save command, and OnDeserialize runs after reading; otherwise a new one gets its
			// defaults.
			if (args.Length > 0)
			{
				using (FileStream file = File.OpenRead(args[0]))
					performer = (CoinAcceptor)new BinaryFormatter().Deserialize(file);
				perf = performer;
				perf.OnDeserialize();
			}
			else
			{
				performer = new CoinAcceptor();
				perf = performer;
				perf.setDefault();
			}
			props = performer;
			perf.OnModeChange(true);
			clsAppGlobals.OnLoadEventHandler = LoadTask;
			// Each event of the performer gets a task through AssignActs, called through DO as the
			// host runs an action, with the event's ID and a task action.
			for (int i = 0; i < perf.getEventCount(); i++)
			{
				clsEventID eventID = new clsEventID();
				eventID.EventID = perf.getEventByIndex(i).getBaseEvent().EventID;
				clsPerformerActions actions = new clsPerformerActions();
				actions.bIsTask = true;
				// The action ID is the event's own ID, so LoadTask, which names the event from the
				// ID it gets, prints that event's name.
				actions.ActionID = eventID.EventID;
				Do(MethodIndex("AssignActs"), eventID, actions);
			}
			Describe();

			// The reader thread blocks on console input while Application.Run pumps messages here.
			// Send runs each command on this thread and waits for it, so commands run one at a
			// time in typed order, on the same thread as the form timers' ticks.
			SynchronizationContext ui = new WindowsFormsSynchronizationContext();
			Thread reader = new Thread(delegate()
			{
				string line;
				while ((line = Console.ReadLine()) != null && line.Trim() != "quit")
				{
					// A null separator splits on white space, and empty entries are dropped, so a
					// blank line gives no words and Run ignores it.
					string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
					// "wait 1.5" sleeps 1500 ms on the reader thread only, so timers keep ticking
					// meanwhile.
					if (words.Length == 2 && words[0] == "wait")
						Thread.Sleep((int)(double.Parse(words[1], CultureInfo.InvariantCulture) * 1000));
					else
						ui.Send(delegate { Run(words); }, null);
				}
				// At the end of input or on "quit", OnClosing runs on the UI thread, then
				// ExitThread ends Application.Run and so Main.
				ui.Send(delegate { perf.OnClosing(); Application.ExitThread(); }, null);
			});
			reader.IsBackground = true;
			reader.Start();
			Application.Run();
		}

		/// <summary>The host's task for an action: here, a line that tells the event and the values.</summary>
		static clsTask LoadTask(bool bNotTask, int actionID)
		{
			// The values are read when the task runs, not when it is loaded.
			return new clsTask(delegate
			{
				Console.WriteLine("event {0}: current {1} total {2} status {3}", perf.getEventNameByID(actionID),
					Value("CurValue"), Value("TotalValue"), Value("Status"));
			});
		}

		static void Describe()
		{
			Iepid id = performer;
			Console.WriteLine("{0} ({1}): {2}", id.StaticTypeName, id.StaticCategory, id.StaticDescription);
			for (int i = 0; i < props.Count; i++)
				Console.WriteLine("property {0} = {1}: {2}", props.GetPropertyName(i), props[i].ToDispString(), props.GetPropertyDesc(i));
			for (int i = 0; i < perf.getMethodCount(); i++)
				Console.WriteLine("method {0}: {1}", perf.getMethod(i).Name, perf.getMethod(i).Description);
			for (int i = 0; i < perf.getEventCount(); i++)
			{
				int eventID = perf.getEventByIndex(i).getBaseEvent().EventID;
				Console.WriteLine("raises {0}: {1}", perf.getEventNameByID(eventID), perf.getEventDescByID(eventID));
			}
			Console.WriteLine("files: " + performer.DistributionFiles());
		}

		/// <summary>
		/// Throws on an unknown name, which Run prints as a message; MethodIndex returns -1
		/// instead, and Run uses that to choose a branch.
		/// </summary>
		static int PropertyIndex(string name)
		{
			for (int i = 0; i < props.Count; i++)
				if (props.GetPropertyName(i) == name)
					return i;
			throw new ArgumentException("no property " + name);
		}

		static int MethodIndex(string name)
		{
			for (int i = 0; i < perf.getMethodCount(); i++)
				if (perf.getMethod(i).Name == name)
					return i;
			return -1;
		}

		static string Value(string property)
		{
			return props[PropertyIndex(property)].ToDispString();
		}

		/// <summary>A typed value: a name in the property's selection list, a number or a text.</summary>
		static object ParseValue(clsPropertyDesc desc, string text)
		{
			// A match in the selection list, by name or by the text of its value, wins. Then an
			// invariant-culture number ("2.5" gives 2.5 as a double), and otherwise the text as
			// typed.
			stPropertySelection[] list = desc == null ? null : desc.GetSelectionList();
			if (list != null)
				foreach (stPropertySelection sel in list)
					if (sel.sName == text || sel.Value.ToString() == text)
						return sel.Value;
			double number;
			if (double.TryParse(text, NumberStyles.Float, CultureInfo.InvariantCulture, out number))
				return number;
			return text;
		}

		/// <summary>Calls the method through DO, as the host runs an action.</summary>
		static void Do(int methodIndex, params object[] values)
		{
			perf.DO(new clsAction(methodIndex, perf.getMethod(methodIndex), values), null, null);
		}

		static void Run(string[] words)
		{
			try
			{
				if (words.Length == 0)
					return;
				// The fixed commands below are tested by their text first, so they come before any
				// method of the same name.
				int method = MethodIndex(words[0]);
				if (words[0] == "get" && words.Length == 2)
				{
					Console.WriteLine("{0} = {1}", words[1], Value(words[1]));
				}
				else if (words[0] == "settings")
				{
					// OnBeforeConfig and OnAfterConfig wrap the dialog whatever it returns; the
					// property is set only when the dialog returns true.
					int index = PropertyIndex("Settings");
					EPClientSettings settings = (EPClientSettings)props.getProperty(index, null);
					settings.OnBeforeConfig();
					object value = null;
					if (props[index].showSelectionDialog(null, ref value))
						props.setProperty(index, null, value);
					settings.OnAfterConfig();
				}
				else if (words[0] == "health")
				{
					foreach (IHealthMonitor monitor in clsAppGlobals.DeviceMonitors)
						Console.WriteLine("{0}: {1}", monitor.DeviceID(), monitor.HealthInfo());
				}
				else if (words[0] == "save" && words.Length == 2)
				{
					// The whole performer is written with BinaryFormatter; passing this file as
					// the first argument at the next start reads it back.
					using (FileStream file = File.Create(words[1]))
						new BinaryFormatter().Serialize(file, performer);
				}
				else if (words[0] == "SetProp" && words.Length >= 3)
				{
					// Words from the third on are joined with single spaces, so the value may hold
					// spaces. It is parsed against that property's descriptor, so selection names
					// resolve.
					clsPerformerProp prop = new clsPerformerProp();
					prop.PropertyID = PropertyIndex(words[1]);
					Do(method, prop, ParseValue(props[prop.PropertyID], string.Join(" ", words, 2, words.Length - 2)));
				}
				else if (method >= 0 && method != MethodIndex("SetProp") && perf.getMethod(method).ParamCount == words.Length - 1)
				{
					object[] values = new object[words.Length - 1];
					for (int i = 0; i < values.Length; i++)
						values[i] = ParseValue(null, words[i + 1]);
					Do(method, values);
				}
				else
				{
					Console.WriteLine("unknown command");
				}
			}
			catch (Exception err)
			{
				// Any failure (unknown property, bad number, file error) prints only its message,
				// and reading goes on.
				Console.WriteLine(err.Message);
			}
		}
	}
}
