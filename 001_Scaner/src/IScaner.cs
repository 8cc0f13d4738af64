/*
 * Declares managed bindings for a COM scanner control, so .NET code can call it and receive its
 * events. Calls on Scaner45Class are extern, and the runtime's COM interop layer carries them out,
 * dispatching by the listed DispIds. Events go the other way: the control calls DataEvent on a
 * sink that implements IScanerEvents, and IScanerEvents_SinkHelper passes the event ID on to a
 * subscribed delegate. The GUIDs, DispIds and member order have to match the registered type
 * library for these bindings to reach the right members.
 */
using System;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;

namespace Scaner
{

	/// <summary>
	/// IScaner54 repeats every IScaner50 member because interop interfaces do not inherit the base
	/// vtable slots. The members must stay in this order for calls made through the dual
	/// interface's vtable.
	/// </summary>
	[ComImport, Guid("8EE25383-3155-493A-BEA0-3FA7D75B17CD"), TypeLibType(TypeLibTypeFlags.FDual)]
	public interface IScaner54 : IScaner50
	{
		/// <summary>
		/// None of these methods is PreserveSig, so a failing HRESULT surfaces as an exception, and
		/// the declared int is the method's out return value.
		/// </summary>
		[DispId(9)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int ShowProperties();
	    [DispId(10)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int AddDevice();
	    [DispId(11)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int DeleteDevice();
	    [DispId(31)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int DeleteEvent();
	    /// <summary>
	    /// -552 is the standard dispatch ID that ActiveX controls use for an About box.
	    /// </summary>
	    [DispId(-552)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void AboutBox();
		[DispId(37)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int WritePortData();
	    [DispId(40)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int ClearOutput();
	    [DispId(42)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int SendEvent([MarshalAs(UnmanagedType.BStr), In] string AData);
	}

	[ComImport, Guid("9EE812C6-E98F-11D2-AF3E-0000E8DBEDCE"), TypeLibType(TypeLibTypeFlags.FDual | TypeLibTypeFlags.FNonExtensible)]
	public interface IScaner50
	{
		[DispId(9)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int ShowProperties();
	    [DispId(10)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int AddDevice();
	    [DispId(11)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int DeleteDevice();
	    [DispId(31)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int DeleteEvent();
	    [DispId(-552)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		void AboutBox();
		[DispId(37)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int WritePortData();
	    [DispId(40)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int ClearOutput();
	    [DispId(42)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		int SendEvent([MarshalAs(UnmanagedType.BStr), In] string AData);
	}

	/// <summary>
	/// This is a pure IDispatch interface, so the control raises the event by invoking DispId 1.
	/// That ID, not the method name, is what binds the sink.
	/// </summary>
	[ComImport, InterfaceType(ComInterfaceType.InterfaceIsIDispatch), Guid("691870D6-592F-11D3-B029-0000E8DBEDCE")]
	public interface IScanerEvents
	{
		[DispId(1)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime), PreserveSig]
		void DataEvent([In] int EventID);
	}

	[ComVisible(false)]
	public delegate void IScanerEvents_DataEventEventHandler([In] int EventID);

	/// <summary>
	/// Source interface of the coclass: the runtime creates IScanerEvents_EventProvider for it
	/// when a caller subscribes to DataEvent.
	/// </summary>
	[ComEventInterface(typeof(IScanerEvents), typeof(IScanerEvents_EventProvider)), ComVisible(false), TypeLibType(TypeLibTypeFlags.FHidden)]
	public interface IScanerEvents_Event
	{
		event IScanerEvents_DataEventEventHandler DataEvent;
	}

	/// <summary>
	/// Coclass interface: callers write new Scaner45() and get Scaner45Class.
	/// </summary>
	[ComImport, Guid("8EE25383-3155-493A-BEA0-3FA7D75B17CD"), CoClass(typeof(Scaner45Class))]
	public interface Scaner45 : IScaner54, IScanerEvents_Event
	{
	}

	[ClassInterface(ClassInterfaceType.None), TypeLibType(TypeLibTypeFlags.FHidden)]
	public sealed class IScanerEvents_SinkHelper : IScanerEvents
	{
		/// <summary>
		/// Target of forwarded events. When it is null there is no subscriber, and DataEvent
		/// returns without doing anything.
		/// </summary>
		public IScanerEvents_DataEventEventHandler m_DataEventDelegate;
		/// <summary>
		/// Connection cookie kept with the sink. The constructor sets it to zero.
		/// </summary>
		public int m_dwCookie;
        public void DataEvent([In]int a)
        {   if (m_DataEventDelegate != null)
            {
                m_DataEventDelegate(a);
            }
            return;
        }
		/// <summary>
		/// Internal, so sinks are only created inside this assembly, and both fields start empty.
		/// </summary>
		internal IScanerEvents_SinkHelper()
		{
			m_dwCookie = 0;
			m_DataEventDelegate = null;
		}
	}

	/// <summary>
	/// The ComSourceInterfaces string lists event interfaces separated by nulls and ends with a
	/// double null; here it names only IScanerEvents.
	/// </summary>
	[ComImport, Guid("691870D7-592F-11D3-B029-0000E8DBEDCE"), TypeLibType(TypeLibTypeFlags.FCanCreate | TypeLibTypeFlags.FControl), ClassInterface(ClassInterfaceType.None), ComSourceInterfaces("Scaner.IScanerEvents\0\0")]
	public class Scaner45Class : IScaner54, Scaner45, IScanerEvents_Event
	{
	    [DispId(9)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public extern virtual int ShowProperties();
		[DispId(10)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public extern virtual int AddDevice();
		[DispId(11)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public extern virtual int DeleteDevice();
		[DispId(31)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public extern virtual int DeleteEvent();
		[DispId(-552)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public extern virtual void AboutBox();
		[DispId(37)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public extern virtual int WritePortData();
		[DispId(40)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public extern virtual int ClearOutput();
	    [DispId(42)]
		[MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public extern virtual int SendEvent([MarshalAs(UnmanagedType.BStr), In] string AData);
		/// <summary>
		/// The runtime handles adding and removing handlers, using the event provider named on
		/// IScanerEvents_Event to connect a sink to the control.
		/// </summary>
		[method: MethodImpl(MethodImplOptions.InternalCall, MethodCodeType = MethodCodeType.Runtime)]
		public virtual extern event IScanerEvents_DataEventEventHandler DataEvent;
	}

}
