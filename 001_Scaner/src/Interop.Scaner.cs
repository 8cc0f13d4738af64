/*
 * Lets .NET handlers subscribe to a COM object's data event through the standard connection-point
 * mechanism. Each added handler gets its own sink helper that is advised on the source's
 * connection point, and the returned cookie is kept so that the same sink can later be unadvised.
 * The connection point is looked up lazily on the first add and released when the last sink is
 * removed, so add and remove share the list and connection-point fields under a lock on the
 * instance.
 */
namespace Scaner
{
    internal sealed partial class IScanerEvents_EventProvider : Scaner.IScanerEvents_Event, System.IDisposable
    {
        private System.Runtime.InteropServices.ComTypes.IConnectionPointContainer m_ConnectionPointContainer;

        /// <summary>
        /// Holds one sink helper per added handler, in the order added. It is null before the first
        /// add and is set back to null when the last handler is removed.
        /// </summary>
        private System.Collections.ArrayList m_aEventSinkHelpers;

        private System.Runtime.InteropServices.ComTypes.IConnectionPoint m_ConnectionPoint;

        /// <summary>
        /// Runs on the first add, or the first add after a full release. It asks the container for
        /// the connection point identified by the GUID built below and starts an empty sink list.
        /// </summary>
        private void Init()
        {
            System.Runtime.InteropServices.ComTypes.IConnectionPoint connectionPoint = null;
            System.Guid tmp = new System.Guid(new byte[16]
            {
                214,
                112,
                24,
                105,
                47,
                89,
                211,
                17,
                176,
                41,
                0,
                0,
                232,
                219,
                237,
                206,
            });
            this.m_ConnectionPointContainer.FindConnectionPoint(ref tmp, out connectionPoint); this.m_ConnectionPoint = (System.Runtime.InteropServices.ComTypes.IConnectionPoint)connectionPoint; 
            this.m_aEventSinkHelpers = new System.Collections.ArrayList();
        }


        public void add_DataEvent(Scaner.IScanerEvents_DataEventEventHandler handler)
        {
            // Locking on the instance makes the list and connection-point updates in add and
            // remove happen together.
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint == null)
                {
                    this.Init();
                }
                Scaner.IScanerEvents_SinkHelper spSink = new Scaner.IScanerEvents_SinkHelper();
                int spCookie = default(int);
                // Advise hands the sink to the source and returns a cookie, which is stored so
                // that remove can unadvise exactly this sink.
                this.m_ConnectionPoint.Advise(spSink, out spCookie);
                spSink.m_dwCookie = spCookie;
                spSink.m_DataEventDelegate = handler;
                this.m_aEventSinkHelpers.Add(spSink);
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        public void remove_DataEvent(Scaner.IScanerEvents_DataEventEventHandler handler)
        {
            System.Threading.Monitor.Enter(this);
            try
            {
                // A null list means nothing is subscribed, so the call does nothing.
                if (this.m_aEventSinkHelpers != null)
                {
                    int index = 0;
                    int cnt = this.m_aEventSinkHelpers.Count;
                    if (index < cnt)
                    {
                        do
                        {
                            Scaner.IScanerEvents_SinkHelper sinkHelper = (Scaner.IScanerEvents_SinkHelper)m_aEventSinkHelpers[index];
                            // Only the first matching sink is removed, so a handler added twice
                            // needs two remove calls.
                            if (sinkHelper.m_DataEventDelegate != null && sinkHelper.m_DataEventDelegate.Equals(handler))
                            {
                                this.m_aEventSinkHelpers.RemoveAt(index);
                                this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                                // Here cnt is the count before RemoveAt, so 1 means the list is
                                // now empty. With two handlers, the first removal sees 2 and stays
                                // connected, and the second sees 1 and releases everything so that
                                // the next add calls Init.
                                if (cnt == 1)
                                {
                                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                                    this.m_ConnectionPoint = null;
                                    this.m_aEventSinkHelpers = null;
                                }
                                // Leaving right after RemoveAt means the loop never reads shifted
                                // indices against the stale cnt.
                                break;
                            }
                            index = unchecked(index + 1);
                        }
                        while (index < cnt);
                    }
                }
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }

        /// <summary>
        /// Only the cast is done here, and an object without IConnectionPointContainer throws at
        /// this point. No connection is made until a handler is added.
        /// </summary>
        public IScanerEvents_EventProvider(System.Object container)
        {
            this.m_ConnectionPointContainer = (System.Runtime.InteropServices.ComTypes.IConnectionPointContainer)container;
        }

        public void Dispose()
        {
            this.Finalize();
            System.GC.SuppressFinalize(this);
        }
    }
}
