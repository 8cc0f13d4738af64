// Stand-in for the barcode-scanner driver (the device's COM server), which cannot be had here:
// a managed connection-point container for IScanerEvents that keeps the advised sinks by cookie
// and fires DataEvent to them, as the driver does when the scanner reads a code.
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices.ComTypes;

namespace Scaner
{
    public class ScanerDriver : IConnectionPointContainer, IConnectionPoint
    {
        public readonly Dictionary<int, IScanerEvents> Sinks = new Dictionary<int, IScanerEvents>();
        private int lastCookie;

        public void FindConnectionPoint(ref Guid riid, out IConnectionPoint ppCP)
        {
            ppCP = riid == typeof(IScanerEvents).GUID ? this : null;
        }

        public void Advise(object pUnkSink, out int pdwCookie)
        {
            pdwCookie = ++lastCookie;
            Sinks.Add(pdwCookie, (IScanerEvents)pUnkSink);
        }

        public void Unadvise(int dwCookie)
        {
            Sinks.Remove(dwCookie);
        }

        /// <summary>
        /// Fires DataEvent to every advised sink.
        /// </summary>
        public void DataEvent(int eventID)
        {
            foreach (IScanerEvents sink in new List<IScanerEvents>(Sinks.Values))
                sink.DataEvent(eventID);
        }

        public void EnumConnectionPoints(out IEnumConnectionPoints ppEnum) { throw new NotSupportedException(); }
        public void GetConnectionInterface(out Guid pIID) { pIID = typeof(IScanerEvents).GUID; }
        public void GetConnectionPointContainer(out IConnectionPointContainer ppCPC) { ppCPC = this; }
        public void EnumConnections(out IEnumConnections ppEnum) { throw new NotSupportedException(); }
    }
}
