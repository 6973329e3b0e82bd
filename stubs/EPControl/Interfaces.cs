// Stand-in for the interfaces of EPControl, the library of the visual programming host that loads
// performers. Only the members that EPCoinAcceptor implements or calls.
using System.Drawing;
using System.Windows.Forms;

namespace EPControl
{
	public interface IPerformer
	{
		short Version { get; }
		int ParentID { get; set; }
		IEPUIDesigner GroupOwner { get; set; }
		void OnLanguageChange();
		void OnRebindData();
		void setDefault();
		void OnModeChange(bool bRun);
		void OnDeserialize();
		void OnClosing();
		void setRunData(string dataName, object data);
		object getRunData(string dataName);
		int getMethodCount();
		clsMethod getMethod(int index);
		void OnSetMethodParameter(clsMethod Method);
		DialogResult SetActionParameters(clsMethod Method, clsAction objAct);
		void DO(clsAction objAction, object sender, EPSTDEventArgs e);
		int getEventCount();
		IEvent getEventByIndex(int Index);
		IEvent getEventByID(int eventID);
		string getEventNameByID(int ID);
		string getEventDescByID(int ID);
	}

	public interface Iepid
	{
		string StaticTypeName { get; set; }
		string StaticParentCategory { get; }
		string StaticCategory { get; }
		string StaticDescription { get; set; }
		Image ImageIcon { get; set; }
		string InstanceName { get; set; }
		int ID { get; set; }
	}

	public interface IProperties
	{
		int Count { get; }
		string GetPropertyName(int index);
		string GetPropertyDesc(int index);
		clsPropertyDesc GetDescObject(int index);
		clsPropertyDesc this[int index] { get; }
		void OnPropertyChange(int index, object rawData, ref bool bReload);
		bool Changed { get; set; }
		void setProperty(int index, object key, object oValue);
		object getProperty(int index, object key);
	}

	public interface IUIResource
	{
		IUIText[] GetUITexts();
	}

	public interface IHealthMonitor
	{
		string DeviceID();
		string HealthInfo();
	}

	public interface IEvent
	{
		clsEPEvent getBaseEvent();
	}

	/// <summary>A list of texts that the host translates.</summary>
	public interface IUIText
	{
	}

	/// <summary>The host's designer surface that groups performers.</summary>
	public interface IEPUIDesigner
	{
	}
}
