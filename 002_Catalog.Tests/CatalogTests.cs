/*
 * Covers the catalogue on a fresh database. It checks the nested-set tree of catalogues (insert,
 * sorted listing, parents, rename and subtree delete), products stored and listed by sort field
 * and order, search by name and by whole barcode, and typed product property values. Tests that
 * switch the culture get the saved one back in Dispose.
 */
using System;
using System.Globalization;
using Catalog;
using KioskInfo.Catalog;
using NestedSet;
using Xunit;

public class CatalogTests : IDisposable
{
    private readonly Kiosk kiosk = new Kiosk();
    /// <summary>
    /// Saved before any test changes CurrentCulture, since later tests in the same process would
    /// otherwise run under ru-RU.
    /// </summary>
    private readonly CultureInfo culture = CultureInfo.CurrentCulture;

    public void Dispose()
    {
        CultureInfo.CurrentCulture = culture;
        kiosk.Dispose();
    }

    private static string[] Names(CatalogCollection catalogs)
    {
        string[] names = new string[catalogs.Length];
        for (int i = 0; i < names.Length; i++)
            names[i] = catalogs.Get(i).Info.Name;
        return names;
    }

    private static string[] Names(ProductCollection products)
    {
        string[] names = new string[products.Length];
        for (int i = 0; i < names.Length; i++)
            names[i] = products.Get(i).ShortName;
        return names;
    }

    [Fact]
    public void TreeIsReadInNameOrderEditedAndDeletedWithItsSubtree()
    {
        Node<CatalogInfo> root = kiosk.Catalog.set.GetRoot();
        // a failed insert is rolled back, so the next one starts its own transaction
        Assert.Throws<NullReferenceException>(() => kiosk.AddChild(root, null));
        Node<CatalogInfo> food = kiosk.AddChild(root, "Продукты");
        Node<CatalogInfo> drinks = kiosk.AddChild(root, "Напитки");
        Node<CatalogInfo> tea = kiosk.AddChild(drinks, "Чай");
        kiosk.AddChild(drinks, "Кофе");

        KioskCatalog catalog = kiosk.Catalog;
        // Order 0 lists sibling catalogues by name ascending and order 1 descending; an index past
        // the end gives null rather than throwing.
        catalog.SortOrder = 0;
        Assert.Equal(new[] { "Напитки", "Продукты" }, Names(catalog.RootCatalogs));
        Assert.Equal(new[] { "Кофе", "Чай" }, Names(catalog.RootCatalogs.Get(0).SubCatalogs));
        Assert.Null(catalog.RootCatalogs.Get(2));
        catalog.SortOrder = 1;
        Assert.Equal(new[] { "Продукты", "Напитки" }, Names(catalog.RootCatalogs));

        KioskInfo.Catalog.Catalog teaCatalog = catalog.GetCatalogByID(tea.Info.ID);
        Assert.Equal("Напитки", teaCatalog.Parent.Info.Name);
        Assert.Equal(drinks.Info.ID, teaCatalog.ParentID);
        Assert.Equal(root.Info.ID, catalog.GetCatalogByID(drinks.Info.ID).ParentID);
        Assert.Equal(-1, catalog.GetCatalogByID(root.Info.ID).ParentID);

        // Edit takes a new info object, so the name is changed on a clone rather than on the
        // node's own info.
        CatalogInfo renamed = (CatalogInfo)tea.Info.Clone();
        renamed.Name = "Зелёный чай";
        tea.Edit(renamed);
        Assert.Equal("Зелёный чай", catalog.GetCatalogByID(tea.Info.ID).Info.Name);

        // Refresh reads the node's row back from the database, so the delete and the bound checks
        // below use stored values, which the inserts under drinks have changed.
        drinks.Refresh();
        drinks.Delete();
        // Deleting drinks removes its whole subtree of three rows, so of the five rows only root
        // and food remain.
        Assert.Equal(2, catalog.set.ExecSQL3("SELECT COUNT(id) FROM tree"));
        root.Refresh();
        food.Refresh();
        // With two nodes left, the nested-set numbering closes up: the root spans 1 to 4 and food
        // sits inside it at 2 to 3.
        Assert.Equal(new[] { 1, 4, 2, 3 }, new[] { root.Info.Left, root.Info.Right, food.Info.Left, food.Info.Right });
    }

    [Fact]
    public void ProductsAreStoredAndListedBySortFieldAndOrder()
    {
        // Prices are checked under a culture whose decimal separator is a comma; the stored 55.5
        // must still read back as 55.5.
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        KioskCatalog catalog = kiosk.Catalog;
        int catalogID = kiosk.AddChild(catalog.set.GetRoot(), "Продукты").Info.ID;
        ProductInfo milk = kiosk.AddProduct(catalogID, "Молоко", 50);
        ProductInfo bread = kiosk.AddProduct(catalogID, "Хлеб", 30);
        // This product belongs to another catalogue and must not appear in the lists below.
        kiosk.AddProduct(catalogID + 1, "Чужой", 1);
        Assert.NotEqual(milk.ID, bread.ID);

        milk.Price = 55.5;
        catalog.product.Set(milk);
        ProductInfo stored = catalog.GetProductByID(milk.ID);
        Assert.Equal("Молоко", stored.ShortName);
        Assert.Equal(55.5, stored.Price);
        Assert.Equal(catalogID, stored.CatalogID);

        // With the fresh catalogue's settings the list is by name; field 1 sorts by price with 30
        // before 55.5, and order 1 reverses that.
        Assert.Equal(new[] { "Молоко", "Хлеб" }, Names(catalog.GetCatalogByID(catalogID).Products));
        catalog.SortField = 1;
        Assert.Equal(new[] { "Хлеб", "Молоко" }, Names(catalog.GetCatalogByID(catalogID).Products));
        catalog.SortOrder = 1;
        Assert.Equal(new[] { "Молоко", "Хлеб" }, Names(catalog.GetCatalogByID(catalogID).Products));

        catalog.product.Remove(bread.ID);
        Assert.Equal(new[] { "Молоко" }, Names(catalog.GetCatalogByID(catalogID).Products));
    }

    [Fact]
    public void FindsByNameAndByWholeBarcode()
    {
        // The search text below starts with an apostrophe and still matches this name by a middle
        // part.
        ProductInfo tea = kiosk.AddProduct(1, "Чай 'Бодрость'", 80);
        ProductInfo coffee = kiosk.AddProduct(1, "Кофе", 200);
        kiosk.Exec("INSERT INTO barcodes(ProductID, Barcode) VALUES(?, ?)", coffee.ID, "46000012");
        kiosk.Exec("INSERT INTO barcodes(ProductID, Barcode) VALUES(?, ?)", tea.ID, "4600001");

        ProductCollection byName = kiosk.Catalog.Find("'Бодр", 0);
        Assert.Equal(1, byName.Length);
        Assert.Equal(tea.ID, byName.Get(0).ID);
        // Mode 1 matches only a whole barcode: "4600001" finds tea but not coffee's longer
        // "46000012", and the prefix "4600" finds nothing.
        ProductCollection byBarcode = kiosk.Catalog.Find("4600001", 1);
        Assert.Equal(1, byBarcode.Length);
        Assert.Equal(tea.ID, byBarcode.Get(0).ID);
        Assert.Equal(0, kiosk.Catalog.Find("4600", 1).Length);
        // Starting from 5 shows that FindByBarcode writes the number of matches back through the
        // ref argument, here 0.
        int found = 5;
        Assert.Empty(kiosk.Catalog.product.FindByBarcode("4600", ref found));
        Assert.Equal(0, found);
        Assert.Equal(0, kiosk.Catalog.Find("Кофе", 2).Length);
    }

    [Fact]
    public void PropertiesAreStoredByTypeAndUpdatedByID()
    {
        CultureInfo.CurrentCulture = new CultureInfo("ru-RU");
        // Types 0, 1 and 2 carry a string, an int and a double value, as the values set below
        // show.
        kiosk.Exec("INSERT INTO properties(ID, name, type, measure) VALUES(?, ?, ?, ?)", 1, "Цвет", 0, "");
        kiosk.Exec("INSERT INTO properties(ID, name, type, measure) VALUES(?, ?, ?, ?)", 2, "Вес", 1, "г");
        kiosk.Exec("INSERT INTO properties(ID, name, type, measure) VALUES(?, ?, ?, ?)", 3, "Жирность", 2, "%");
        ProductInfo milk = kiosk.AddProduct(1, "Молоко", 50);
        ProductProperties properties = kiosk.Catalog.productProperties;
        // ID -1 marks each value as new; they are read back in the order given, which is also
        // their Weight order.
        properties.Set(milk.ID, new[]
        {
            new PropertyValue { ID = -1, PropID = 1, Type = 0, Value = "белый", Weight = 1 },
            new PropertyValue { ID = -1, PropID = 2, Type = 1, Value = 900, Weight = 2 },
            new PropertyValue { ID = -1, PropID = 3, Type = 2, Value = 2.5, Weight = 3 },
        });

        ProductPropertiesCollection stored = kiosk.Catalog.GetProductByID(milk.ID).Properties;
        Assert.Equal(3, stored.Length);
        Assert.Equal(new object[] { "белый", 900, 2.5 }, new[] { stored.Get(0).Value, stored.Get(1).Value, stored.Get(2).Value });
        Assert.Equal("Вес", stored.Get(1).Name);
        Assert.Equal("г", stored.Get(1).Measure);
        Assert.Null(stored.Get(3));

        // Passing a value that already has a stored ID updates that row: the count stays 3 and the
        // weight now reads 1000.
        PropertyValue weight = stored.Get(1);
        weight.Value = 1000;
        properties.Add(milk.ID, weight);
        Assert.Equal(3, properties.Count(milk.ID));
        Assert.Equal(1000, properties.GetAll(milk.ID)[1].Value);
    }

    /// <summary>
    /// An info type with DB fields only for ID and CatalogID, which the Product constructor is
    /// expected to refuse with a CatalogException.
    /// </summary>
    private class NoKeysInfo : IProductInfo
    {
        [DBFieldAttribute("ID")]
        public int ID { get; set; }
        [DBFieldAttribute("CatalogID")]
        public int CatalogID { get; set; }
    }

    [Fact]
    public void ProductWithoutKeysIsRefused()
    {
        Assert.Throws<CatalogException>(() => new Product<NoKeysInfo>(null));
    }
}
