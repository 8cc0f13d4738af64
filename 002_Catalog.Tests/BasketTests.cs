/*
 * Exercises the basket and orders on a fresh kiosk database. Repeated adds of one product merge
 * into a single line, and the counts and the total follow every change. Sorting follows the
 * catalogue's sort field and order. An order made from the basket can be read back both from the
 * database and from its XML file.
 */
using System;
using System.IO;
using System.Xml.Linq;
using KioskInfo.Catalog;
using Xunit;

public class BasketTests : IDisposable
{
    private readonly Kiosk kiosk = new Kiosk();

    public void Dispose() { kiosk.Dispose(); }

    private static ProductInfo Product(int id, string name, double price)
    {
        ProductInfo info = new ProductInfo();
        info.ID = id;
        info.ShortName = name;
        info.Price = price;
        return info;
    }

    private static string[] Names(Bin bin)
    {
        // Sorting first makes the names follow the current SortField and SortOrder.
        bin.Sort();
        string[] names = new string[bin.Count];
        for (int i = 0; i < names.Length; i++)
            names[i] = bin.Get(i).ShortName;
        return names;
    }

    [Fact]
    public void BasketMergesLinesCountsUnitsAndSorts()
    {
        Bin bin = kiosk.Catalog.Bin;
        bin.Add(Product(1, "Хлеб", 30), 2);
        bin.Add(Product(2, "Молоко", 55.5), 1);
        bin.Add(Product(3, "Сыр", 300), 1);
        // This has the same ID as the first line, so that line's count becomes 2 + 1 = 3 instead
        // of a fourth line appearing; Remove(99) names no line and changes nothing.
        bin.Add(Product(1, "Хлеб", 30), 1);
        bin.Remove(99);
        Assert.Equal(3, bin.Count);
        Assert.Equal(5, bin.ItemsCount);
        Assert.Equal(3, bin.Get(bin.Find(1)).ItemsCount);
        Assert.Equal(3 * 30 + 55.5 + 300, bin.Summa);

        // Field 0 with order 0 lists by name ascending, and order 1 reverses that; field 1 sorts
        // by price, giving 300, 55.5, 30 descending and then 30, 55.5, 300 ascending.
        Assert.Equal(new[] { "Молоко", "Сыр", "Хлеб" }, Names(bin));
        kiosk.Catalog.SortOrder = 1;
        Assert.Equal(new[] { "Хлеб", "Сыр", "Молоко" }, Names(bin));
        kiosk.Catalog.SortField = 1;
        Assert.Equal(new[] { "Сыр", "Молоко", "Хлеб" }, Names(bin));
        kiosk.Catalog.SortOrder = 0;
        Assert.Equal(new[] { "Хлеб", "Молоко", "Сыр" }, Names(bin));

        // Removing by product ID drops the whole three-unit bread line, leaving 1 + 1 units.
        bin.Remove(1);
        Assert.Equal(2, bin.ItemsCount);
        Assert.Equal(-1, bin.Find(1));
        bin.Clear();
        Assert.Equal(0, bin.Count);
        Assert.Equal(0, bin.ItemsCount);
    }

    [Fact]
    public void OrderIsStoredReadBackAndWrittenAsXml()
    {
        Bin bin = kiosk.Catalog.Bin;
        bin.Add(Product(1, "Хлеб", 30), 2);
        bin.Add(Product(2, "Молоко", 55.5), 1);

        Order created = Order.CreateOrder(bin);
        Order order = bin.GetOrder(created.ID);
        Assert.Equal("Киоск №1", order.Kiosk);
        Assert.Equal(115.5, order.Summa);
        Assert.True((DateTime.Now - order.Date).TotalMinutes < 1);
        Assert.Equal(2, order.Length);
        Assert.Equal(new object[] { 1, "Хлеб", 30.0, 2 }, new object[] { order.Get(0).ID, order.Get(0).ShortName, order.Get(0).Price, order.Get(0).ItemsCount });
        Assert.Equal("Молоко", order.Get(1).ShortName);
        Assert.Null(order.Get(2));

        XElement xml = XElement.Load(Path.Combine(kiosk.Dir, "orders", order.ID + ".xml"));
        // XElement writes a double in invariant form, so the sum reads "115.5" whatever the
        // current culture.
        Assert.Equal("115.5", xml.Element("Summa").Value);
        Assert.Equal(2, new System.Collections.Generic.List<XElement>(xml.Elements("Item")).Count);
        Assert.Null(bin.GetOrder(order.ID + 1));
    }
}
