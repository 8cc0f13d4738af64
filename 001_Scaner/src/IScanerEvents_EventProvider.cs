/*
 * Connects DataEvent handlers to a COM connection point through add_DataEvent and
 * remove_DataEvent, and at teardown unadvises each sink helper by its cookie before releasing the
 * connection point.
 */
namespace Scaner
{
    internal sealed partial class IScanerEvents_EventProvider
    {
        /// <summary>
        /// This is an explicit interface event, so it is reached only through IScanerEvents_Event,
        /// and each subscription is passed on to add_DataEvent or remove_DataEvent.
        /// </summary>
        event Scaner.IScanerEvents_DataEventEventHandler Scaner.IScanerEvents_Event.DataEvent
        {
            add { this.add_DataEvent(value); }
            remove { this.remove_DataEvent(value); }
        }

        /// <summary>
        /// Unadvises every sink still connected and releases the connection point; errors are
        /// ignored, since it runs at teardown.
        /// </summary>
        public void Finalize()
        {
            // Holding this object's monitor serialises the walk over the sink list with any other
            // code that locks the same instance.
            System.Threading.Monitor.Enter(this);
            try
            {
                if (this.m_ConnectionPoint != null)
                {
                    foreach (Scaner.IScanerEvents_SinkHelper sinkHelper in this.m_aEventSinkHelpers)
                        this.m_ConnectionPoint.Unadvise(sinkHelper.m_dwCookie);
                    System.Runtime.InteropServices.Marshal.ReleaseComObject(this.m_ConnectionPoint);
                }
            }
            catch (System.Exception)
            {
            }
            finally
            {
                System.Threading.Monitor.Exit(this);
            }
        }
    }
}
