/*
 * Checks that the event provider for the scanner's COM event interface passes a driver's DataEvent
 * to every attached handler, stops calling a handler once it is removed, and leaves the driver
 * with no sinks after Dispose.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using Scaner;
using Xunit;

public class ScanerEventsTests
{
    [Fact]
    public void DataEventReachesEveryHandlerUntilRemovedOrDisposed()
    {
        ScanerDriver driver = new ScanerDriver();
        ComEventInterfaceAttribute attribute = (ComEventInterfaceAttribute)Attribute.GetCustomAttribute(typeof(IScanerEvents_Event), typeof(ComEventInterfaceAttribute));
        // The provider class is internal, so its type is taken from the attribute and built by
        // reflection, with the driver as its only argument.
        IScanerEvents_Event scaner = (IScanerEvents_Event)Activator.CreateInstance(attribute.EventProvider, driver);
        List<int> first = new List<int>(), second = new List<int>();
        IScanerEvents_DataEventEventHandler firstHandler = first.Add;
        scaner.DataEvent += firstHandler;
        scaner.DataEvent += second.Add;

        driver.DataEvent(7);
        scaner.DataEvent -= firstHandler;
        driver.DataEvent(8);

        Assert.Equal(new[] { 7 }, first);
        Assert.Equal(new[] { 7, 8 }, second);
        ((IDisposable)scaner).Dispose();
        Assert.Empty(driver.Sinks);
    }
}
