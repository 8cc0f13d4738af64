/*
 * Gives each test a kiosk in a temporary folder, with helpers to add catalogues, add products and
 * run parameterised SQL. Config.Path and Config.Instance are static and shared by every kiosk, so
 * tests run one at a time. Dispose closes the connection and deletes the folder.
 */
using System;
using System.Data.OleDb;
using System.IO;
using KioskInfo;
using KioskInfo.Catalog;
using NestedSet;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

/// <summary>
/// A kiosk on a new database made from catalog.sql, with the shipped config.xml, in a folder of its own.
/// </summary>
public class Kiosk : IDisposable
{
    public readonly string Dir = Path.Combine(Path.GetTempPath(), "kiosk-" + Guid.NewGuid());
    public readonly KioskCatalog Catalog;

    public Kiosk()
    {
        Directory.CreateDirectory(Dir);
        File.Copy("config.xml", Path.Combine(Dir, "config.xml"));
        // An empty file is created first so that GetDBConnectionString, which refuses a missing
        // database file, accepts it.
        File.Create(Path.Combine(Dir, "catalog.mdb")).Close();
        Config.Path = Dir;
        Config.Reload();
        OleDbConnection connection = new OleDbConnection(Config.Instance.GetDBConnectionString());
        connection.Open();
        // The whole script runs as one command on the open connection.
        new OleDbCommand(File.ReadAllText("catalog.sql"), connection).ExecuteNonQuery();
        Catalog = new KioskCatalog(connection);
    }

    public Node<CatalogInfo> AddChild(Node<CatalogInfo> parent, string name)
    {
        Node<CatalogInfo> child = new Node<CatalogInfo>(Catalog.set);
        child.Info.Name = name;
        parent.AddLeftChild(child);
        return child;
    }

    public ProductInfo AddProduct(int catalogID, string name, double price)
    {
        ProductInfo info = new ProductInfo();
        info.CatalogID = catalogID;
        info.ShortName = name;
        info.Price = price;
        // AddNew fills in info.ID, which the tests read back.
        Catalog.product.AddNew(info);
        return info;
    }

    public void Exec(string sql, params object[] values)
    {
        OleDbCommand command = new OleDbCommand(sql, Catalog.Connection);
        foreach (object value in values)
            command.Parameters.AddWithValue("@p", value);
        command.ExecuteNonQuery();
    }

    public void Dispose()
    {
        Catalog.Connection.Close();
        // The connection is closed first, since the database file inside the folder would
        // otherwise still be open.
        Directory.Delete(Dir, true);
    }
}
