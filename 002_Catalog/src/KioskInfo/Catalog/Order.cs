/*
 * Stores a basket as an order and reads orders back. CreateOrder writes the order header and one
 * row per basket line in one transaction and takes the new number from @@identity. It then reloads
 * the order through GetOrder and writes it as an XML file named after that number. GetOrder reads
 * the header and then the lines, and returns null when no header has the given number.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.IO;
using System.Runtime.InteropServices;
using System.Xml.Linq;

namespace KioskInfo.Catalog
{
    /// <summary>
    /// Заказ: сохраняется в БД и выгружается XML-файлом
    /// </summary>
    [ComVisible(true)]
    public class Order
    {
        /// <summary>
        /// Номер заказа
        /// </summary>
        public int ID;
        /// <summary>
        /// Название киоска
        /// </summary>
        public string Kiosk;
        /// <summary>
        /// Дата заказа
        /// </summary>
        public DateTime Date;
        /// <summary>
        /// Сумма заказа
        /// </summary>
        public double Summa;
        /// <summary>
        /// Кол-во строк заказа
        /// </summary>
        public int Length;

        /// <summary>
        /// Order lines, filled only by GetOrder; Length mirrors their count.
        /// </summary>
        private List<BinProductInfo> items = new List<BinProductInfo>();

        /// <summary>
        /// Возвращает строку заказа по индексу
        /// </summary>
        /// <param name="index">Индекс</param>
        /// <returns>Товар, его цена и кол-во</returns>
        public BinProductInfo Get(int index)
        {
            // Indexes from 0 to Length - 1 return a line and anything else gives null; for a
            // two-line order Get(2) is null.
            if (index < Length && index > -1)
                return items[index];
            return null;
        }

        /// <summary>
        /// Сохраняет корзину как заказ в БД и выгружает его в XML
        /// </summary>
        /// <param name="bin">Корзина</param>
        /// <returns>Заказ</returns>
        public static Order CreateOrder(Bin bin)
        {
            OleDbCommand command = new OleDbCommand("INSERT INTO orders(Kiosk,OrderDate,Summa) VALUES(?,?,?)", KioskCatalog.Instance.Connection);
            OleDbTransaction transaction = null;
            int orderID;
            try
            {
                // The header and all lines are written in one transaction, so a failure leaves no
                // partial order.
                transaction = command.Connection.BeginTransaction(IsolationLevel.ReadCommitted);
                command.Transaction = transaction;
                command.Parameters.AddWithValue("@kiosk", Config.Instance.InstanceName);
                command.Parameters.AddWithValue("@date", DateTime.Now);
                command.Parameters.AddWithValue("@summa", bin.Summa);
                command.ExecuteNonQuery();
                command.Parameters.Clear();
                // @@identity gives the autonumber last generated on this connection, which here is
                // the header just inserted.
                command.CommandText = "SELECT @@identity";
                orderID = (int)command.ExecuteScalar();
                // The same command is reused for each line, with its parameters cleared first
                // because they bind by position.
                command.CommandText = "INSERT INTO ordersItems(OrderID,ProductID,ShortName,Price,ItemsCount) VALUES(?,?,?,?,?)";
                for (int i = 0; i < bin.Count; i++)
                {
                    BinProductInfo item = bin.Get(i);
                    command.Parameters.Clear();
                    command.Parameters.AddWithValue("@order", orderID);
                    command.Parameters.AddWithValue("@product", item.ID);
                    command.Parameters.AddWithValue("@name", item.ShortName);
                    command.Parameters.AddWithValue("@price", item.Price);
                    command.Parameters.AddWithValue("@count", item.ItemsCount);
                    command.ExecuteNonQuery();
                }
                transaction.Commit();
            }
            catch (DbException e)
            {
                try
                {
                    // A failed rollback is ignored, so the original database error is the one
                    // rethrown.
                    transaction.Rollback();
                }
                catch { }
                throw e;
            }

            // The catch always rethrows, so orderID is assigned by this point; the order is read
            // back so the XML holds the stored values.
            Order order = GetOrder(orderID);
            // один XML-файл на заказ, названный его номером
            string dir = Config.GetAbsolutePath(Config.Instance.OrderXMLDir);
            Directory.CreateDirectory(dir);
            // For example, a basket of 2 × 30 and 1 × 55.5 gives Summa 115.5 and two Item
            // elements; XElement writes the numbers and the date in invariant XML form.
            XElement xml = new XElement("Order", new XElement("ID", order.ID), new XElement("Kiosk", order.Kiosk),
                new XElement("Date", order.Date), new XElement("Summa", order.Summa));
            foreach (BinProductInfo item in order.items)
                xml.Add(new XElement("Item", new XElement("ProductID", item.ID), new XElement("ShortName", item.ShortName),
                    new XElement("Price", item.Price), new XElement("ItemsCount", item.ItemsCount)));
            // Saving replaces any existing file with the same number.
            xml.Save(Path.Combine(dir, order.ID + ".xml"));
            return order;
        }

        /// <summary>
        /// Загружает заказ из БД
        /// </summary>
        /// <param name="ID">Номер заказа</param>
        /// <returns>Заказ или null</returns>
        public static Order GetOrder(int ID)
        {
            OleDbCommand command = new OleDbCommand("SELECT ID,Kiosk,OrderDate,Summa FROM orders WHERE ID=?", KioskCatalog.Instance.Connection);
            command.Parameters.AddWithValue("@id", ID);
            Order order = null;
            try
            {
                IDataReader reader = command.ExecuteReader();
                if (reader.Read())
                {
                    order = new Order();
                    order.ID = (int)reader["ID"];
                    order.Kiosk = reader["Kiosk"] as string;
                    order.Date = (DateTime)reader["OrderDate"];
                    order.Summa = (double)reader["Summa"];
                }
                reader.Close();
                // No header row means no such order, and the lines are not queried.
                if (order == null)
                    return null;

                // The command keeps its single @id parameter, which binds to the one ? of this
                // query as well; lines come back ordered by their row ID.
                command.CommandText = "SELECT ProductID,ShortName,Price,ItemsCount FROM ordersItems WHERE OrderID=? ORDER BY ID";
                reader = command.ExecuteReader();
                while (reader.Read())
                {
                    BinProductInfo item = new BinProductInfo();
                    item.ID = (int)reader["ProductID"];
                    item.ShortName = reader["ShortName"] as string;
                    item.Price = (double)reader["Price"];
                    item.ItemsCount = (int)reader["ItemsCount"];
                    order.items.Add(item);
                }
                reader.Close();
            }
            catch (DbException e)
            {
                throw e;
            }
            // Length is set only here, after all lines have been read.
            order.Length = order.items.Count;
            return order;
        }
    }
}
