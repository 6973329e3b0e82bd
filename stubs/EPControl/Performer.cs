// Stand-in for the method, action, event and task classes of EPControl, the host's library.
using System;
using System.Runtime.Serialization;

namespace EPControl
{
	public class EPSTDEventArgs : EventArgs
	{
	}

	/// <summary>A method that a performer offers, with the descriptors of its parameters.</summary>
	public class clsMethod
	{
		public IPerformer owner;
		private clsPropertyDesc[] parameterTypes;
		private string sName;
		private string sDesc;

		public clsMethod(params clsPropertyDesc[] parameterTypes)
		{
			this.parameterTypes = parameterTypes;
		}

		public int ParamCount
		{
			get { return parameterTypes.Length; }
		}

		public clsPropertyDesc getParameterType(int i)
		{
			return parameterTypes[i];
		}

		public void SetDescription(string name, string desc)
		{
			sName = name;
			sDesc = desc;
		}

		public string Name { get { return sName; } }
		public string Description { get { return sDesc; } }
	}

	/// <summary>A call of a performer's method, with its parameters' values.</summary>
	public class clsAction
	{
		public int nMethodID;
		public clsProperty[] methodParams;

		/// <summary>Each value goes into a copy of its parameter's property, as the host sets an action.</summary>
		public clsAction(int methodID, clsMethod method, params object[] values)
		{
			nMethodID = methodID;
			methodParams = new clsProperty[method.ParamCount];
			for (int i = 0; i < method.ParamCount; i++)
			{
				methodParams[i] = method.getParameterType(i).objProperty.Clone2();
				methodParams[i].setProperty(values[i]);
			}
		}
	}

	/// <summary>Names a property of a performer.</summary>
	[Serializable]
	public class clsPerformerProp
	{
		public int PropertyID;
		public object AdditionalID;
	}

	/// <summary>A parameter whose value is a clsPerformerProp.</summary>
	[Serializable]
	public class clsPropPerformerProp : clsProperty
	{
	}

	[Serializable]
	public class clsEventID
	{
		public int EventID;
	}

	[Serializable]
	public class clsPerformerActions
	{
		public bool bIsTask;
		public int ActionID;
	}

	/// <summary>The actions that the host loaded for an event.</summary>
	public class clsTask
	{
		private EventHandler actions;

		public clsTask(EventHandler actions)
		{
			this.actions = actions;
		}

		public void Run(object sender, EventArgs e)
		{
			actions(sender, e);
		}
	}

	public class clsEPEvent : IEvent
	{
		public readonly int EventID;
		private clsTask objTask;

		public clsEPEvent(int id)
		{
			EventID = id;
		}

		public clsEPEvent getBaseEvent()
		{
			return this;
		}

		public void setTask(clsTask task)
		{
			objTask = task;
		}

		/// <summary>Runs the task set on the event, if any.</summary>
		public void epHandler(object sender, EPSTDEventArgs e)
		{
			if (objTask != null)
				objTask.Run(sender, e);
		}
	}

	/// <summary>Writes and reads the property values of a performer.</summary>
	public class clsPerformerSerializer
	{
		private IProperties performer;

		public clsPerformerSerializer(IProperties performer)
		{
			this.performer = performer;
		}

		public void Save(SerializationInfo info, StreamingContext context)
		{
			for (int i = 0; i < performer.Count; i++)
			{
				info.AddValue("p" + i, performer.GetDescObject(i).objProperty);
			}
		}

		public void Load(SerializationInfo info, StreamingContext context)
		{
			for (int i = 0; i < performer.Count; i++)
			{
				performer.GetDescObject(i).objProperty = (clsProperty)info.GetValue("p" + i, typeof(clsProperty));
			}
		}
	}
}
