/*
 * Drives a CoinAcceptor through the performer interfaces. Methods run by ID through DO, properties
 * are set through the SetProp method, and values are read back through getProperty. The
 * constructor either builds a new performer after deleting the stored coin settings, or revives a
 * deserialized one. It then gives each event a task that appends the event's name to Events. Pump,
 * WhenShown, SetField and Click run the Windows Forms message loop and work modal dialogs from
 * test code.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading;
using System.Windows.Forms;
using EPCoinAcceptor;
using EPControl;
using Microsoft.Win32;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace EPCoinAcceptor.Tests
{
	/// <summary>Drives a CoinAcceptor as the host does, with a task on each event that records it.</summary>
	class Host : IDisposable
	{
		// method IDs
		public const int SetProp = 0, Start = 1, Pause = 2, Resume = 3, Stop = 4, Count1 = 5, Reset = 6,
			AssignActs = 7, SetValue = 8, AddValue = 9, SetTotal = 10;
		// property IDs
		public const int Validator = 1, Settings = 2, ChkPeriod = 3, TimePrice = 4, UsePrice = 5, MinValue = 6,
			LowValue = 7, CurValue = 8, TotalValue = 9, Status = 10, Paused = 11, CoinEnable = 12, Monitor = 13;

		public readonly CoinAcceptor Performer;
		/// <summary>
		/// Holds event names in the order they fired, appended by the tasks the constructor
		/// assigns.
		/// </summary>
		public readonly List<string> Events = new List<string>();

		/// <summary>A new performer on a registry with no settings, or the one given.</summary>
		public Host(CoinAcceptor loaded = null)
		{
			clsAppGlobals.RunMode = true;
			Performer = loaded;
			if (loaded == null)
			{
				// Deleting the key, if it exists, makes a new performer start from defaults
				// instead of settings saved by an earlier test.
				Registry.CurrentUser.DeleteSubKeyTree(@"Software\EPControl\CoinSettings", false);
				Performer = new CoinAcceptor();
				Perf.setDefault();
			}
			else
			{
				Perf.OnDeserialize();
			}
			Perf.OnModeChange(true);
			// The performer asks this handler for a task for each action ID. Each task records the
			// name of that ID.
			clsAppGlobals.OnLoadEventHandler = delegate(bool bNotTask, int actionID)
			{
				return new clsTask(delegate { Events.Add(Perf.getEventNameByID(actionID)); });
			};
			for (int i = 0; i < Perf.getEventCount(); i++)
			{
				clsEventID eventID = new clsEventID();
				eventID.EventID = 200 + i;
				clsPerformerActions actions = new clsPerformerActions();
				actions.bIsTask = true;
				// The action ID is set to the event ID so that the recording task can look up the
				// event's name.
				actions.ActionID = eventID.EventID;
				Do(AssignActs, eventID, actions);
			}
		}

		public IPerformer Perf { get { return Performer; } }
		public IProperties Props { get { return Performer; } }
		public CoinSetting Coin { get { return (CoinSetting)Get(Settings); } }

		public void Do(int method, params object[] values)
		{
			Perf.DO(new clsAction(method, Perf.getMethod(method), values), null, null);
		}

		public void Set(int property, object value)
		{
			clsPerformerProp prop = new clsPerformerProp();
			prop.PropertyID = property;
			// A property is set by calling method SetProp with the property descriptor and the new
			// value as arguments.
			Do(SetProp, prop, value);
		}

		public object Get(int property)
		{
			return Props.getProperty(property, null);
		}

		/// <summary>Starts on COM1 with the coin values 5, 10, 25, 50, 100 and 200.</summary>
		public void StartTL4()
		{
			// Emptying COM1 drops characters left by earlier tests.
			File.WriteAllText("COM1", "");
			// The coin values must be in place before Start is called.
			Coin.coinValues = new short[] { 5, 10, 25, 50, 100, 200 };
			Do(Start);
		}

		public void Dispose()
		{
			Perf.OnClosing();
		}

		/// <summary>Runs the message loop until the condition holds, for five seconds at most.</summary>
		public static void Pump(Func<bool> until)
		{
			Stopwatch watch = Stopwatch.StartNew();
			// The loop gives up after five seconds even if the condition still fails, and the
			// assertions that follow then fail.
			while (!until() && watch.Elapsed.TotalSeconds < 5)
			{
				Application.DoEvents();
				Thread.Sleep(10);
			}
		}

		/// <summary>Acts on the next modal dialog shown, as a user does.</summary>
		public static void WhenShown(Action<Form> act)
		{
			// A Windows Forms timer still ticks inside a dialog's modal loop, so it can find the
			// dialog while showing it blocks the caller.
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer();
			timer.Interval = 100;
			timer.Tick += delegate
			{
				foreach (Form form in Application.OpenForms)
				{
					if (form.Modal && form.Visible)
					{
						// Stopping the timer first makes act run only once.
						timer.Stop();
						act(form);
						return;
					}
				}
			};
			timer.Start();
		}

		public static void SetField(Form form, string name, object value)
		{
			Control field = form.Controls[name];
			// Number fields take the value through Convert.ToDecimal. Any other control takes it
			// as text, so value must be a string there.
			if (field is NumericUpDown)
				((NumericUpDown)field).Value = Convert.ToDecimal(value);
			else
				field.Text = (string)value;
		}

		public static void Click(Form form, string button)
		{
			((Button)form.Controls[button]).PerformClick();
		}
	}
}
