using System;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.Data.OleDb;
using System.Runtime.InteropServices;

namespace Catalog
{
	/// <summary>
	/// Класс, работающий со свойствами товаров.
	/// </summary>
	public class ProductProperties
	{
		/// <summary>
		/// Only the command is kept. Every method overwrites its CommandText, and none of them
		/// opens or closes the connection.
		/// </summary>
		public ProductProperties(IDbCommand Command)
		{
			// сохраняем команду
			cmd = Command;
		}

		/// <summary>
		/// Получить информацию о свойствах товара
		/// </summary>
		/// <param name="productID">ID товара</param>
		/// <returns>Информация о свойствах</returns>
		public PropertyValue[] GetAll(int productID)
		{
            // необходимо получить общее количество свойств
            // для отображения данных
            int count = Count(productID);
            PropertyValue[] values = null;

			// получаем значения свойств
			cmd.CommandText = "SELECT productsProperties.ID,type,string,integer,float,propID,name,measure,weight " +
					"FROM " +
					"     productsProperties " +
					"INNER JOIN " +
					"     properties " +
					"ON " +
					"     productsProperties.propID=properties.ID " +
					"WHERE productID=" + productID +
					" ORDER BY weight";
            try
            {
                // The count is taken before this query. Rows past it are dropped, and missing rows
                // leave null entries.
                IDataReader reader = cmd.ExecuteReader();
                // массив с данными о свойствах
                values = new PropertyValue[count];
                // для каждого свойства
                for (int i = 0; reader.Read() && i < count; ++i)
                {
                    // On a bad cast the reader is closed before the exception is rethrown, so the
                    // command can be reused.
                    try
                    {
                        // копируем свойство в объект
                        values[i] = new PropertyValue();
                        // копируем идентификатор
                        values[i].ID = (int)reader["ID"];
                        // копируем тип
                        values[i].Type = (byte)reader["type"];
                        // копируем единицу измерения
                        values[i].Measure = (reader["measure"] is DBNull) ? "" :
                            (string)reader["measure"];
                        // копируем наименование
                        values[i].Name = (reader["name"] is DBNull) ? "" :
                            (string)reader["name"];
                        // копируем идентификатор в справочнике
                        values[i].PropID = (int)reader["propID"];
                        // копируем вес
                        values[i].Weight = (reader["weight"] is DBNull) ? 0 :
                            (int)reader["weight"];
                        // копируем значение
                        switch (values[i].Type)
                        {
                            // Types 0, 3 and 4 share the string column, 1 uses integer and 2 uses
                            // float. Any other type leaves Value null.
                            case 0:  // строка
                            case 3:  // цвет
                            case 4:  // массив
                                // The raw column value is assigned first, and then a DBNull is
                                // replaced with an empty value of the matching type.
                                values[i].Value = 
                                    (values[i].Value = reader["string"]).GetType() ==
                                        typeof(DBNull) ?
                                    "" : (string)values[i].Value;
                                break;
                            case 1:  // целое
                                values[i].Value = 
                                    (values[i].Value = reader["integer"]).GetType() ==
                                        typeof(DBNull) ?
                                    0 : (int)values[i].Value;
                                break;
                            case 2:  // дробное
                                // The conditional's type is double, so a missing float is stored
                                // as a boxed 0.0 and not as an int.
                                values[i].Value =
                                    (values[i].Value = reader["float"]).GetType() ==
                                        typeof(DBNull) ?
                                    0 : (double)values[i].Value;
                                break;
                            default: break;
                        }
                    }
                    catch (InvalidCastException e)
                    { reader.Close(); throw e; }
                }
                // закрываем читатель данных
                reader.Close();
            }
            catch (DbException e)
            { throw e; }

            return values;
        }

        /// <summary>
        /// Получить количество свойств у товара
        /// </summary>
        /// <param name="productID">ID товара</param>
        /// <returns>Количество свойств у товара</returns>
        public int Count(int productID)
		{
			cmd.CommandText = "SELECT COUNT(*) FROM productsProperties WHERE productID=" +
					productID;
            int count = 0;
            try
            {
                count = (int)cmd.ExecuteScalar();
            }
            catch (DbException e)
            {
                throw e;
            }
            return count;
        }

		/// <summary>
		/// Удалить все свойства товара, соответствующие productID
		/// </summary>
		/// <param name="productID">ID товара</param>
		public void Clear(int productID)
		{
			cmd.CommandText = "DELETE FROM productsProperties WHERE productID=" + productID;
            try
            {
                cmd.ExecuteNonQuery();
            }
			catch(DbException e)
			{
                throw e;
			}
		}

		public void Add(int productID, PropertyValue value)
		{
			string dataType = "";
			// определяем тип добавляемых данных
			switch(value.Type)
			{
				// The column names are bracketed because they coincide with SQL type keywords.
				case 0: case 3: case 4: dataType = "[string]"; break;
				case 1: dataType = "[integer]"; break;
				case 2: dataType = "[float]"; break;
			}
			// определяем добавляемый параметр
			string data = Convert.ToString(value.Value, System.Globalization.CultureInfo.InvariantCulture);
			// ограничение по размеру
			data = (data.Length > 255) ? data.Substring(0, 255) : data;
			// экранируем апострофы
			data = data.Replace("'", "''");
			// если есть ID у свойства
			if (value.ID != -1)
			{
				// существует ли свойство
				if (Exist(value.ID))
					cmd.CommandText = "UPDATE productsProperties SET " +
						dataType +"='" + data + "', propID=" + value.PropID +
						", weight=" + value.Weight +
						" WHERE ID=" + value.ID;
				else
					cmd.CommandText = "INSERT INTO productsProperties(productID,propID,weight," +
						dataType + ") VALUES(" + 
						productID + "," + value.PropID + "," + value.Weight + ",'" + 
						data + "')";
			}
			else
				cmd.CommandText = "INSERT INTO productsProperties(productID,propID,weight," +
						dataType + ") VALUES(" + 
						productID + "," + value.PropID + "," + value.Weight + ",'" + 
						data + "')";
			try
			{
                cmd.ExecuteNonQuery();
			}
			catch(DbException e)
			{
                throw e;
			}
		}

		public bool Exist(int propertyValID)
		{
			cmd.CommandText = "SELECT COUNT(ID) FROM productsProperties WHERE ID=" +
				propertyValID;
			bool ret = false;
            try
            {
                // True only when exactly one row has this ID.
                ret = 1 == (int)cmd.ExecuteScalar();
            }
            catch (DbException e)
            {
                throw e;
            }
            return ret;
        }

		/// <summary>
		/// Записать в базу информацию о свойствах товар
		/// </summary>
		/// <param name="productID">ID товара</param>
		/// <param name="values">Информация о свойствах</param>
		public void Set(int productID, PropertyValue[] values)
		{
			// After Clear, Exist finds none of this product's former rows, so their values are
			// inserted again under new IDs. No transaction is used: if an Add fails, the cleared
			// rows stay deleted and only the earlier values are written back.
			Clear(productID);
			for(int i=0; i < values.Length; i++)
				Add(productID, values[i]);
		}

		private IDbCommand cmd;
	}

	/// <summary>
	/// Класс с информацией о свойстве товара
	/// </summary>
    [ComVisible(true)]
    public class PropertyValue
    {
        /// <summary>
        /// Индентификатор значения свойства в таблице.
        /// </summary>
        public int ID;
        /// <summary>
        /// Наименование свойства
        /// </summary>
        public string Name;
        /// <summary>
        /// Тип хранимого значения
        /// </summary>
        public int Type;
        /// <summary>
        /// (Опционально) Единица измерения
        /// </summary>
        public string Measure;
        /// <summary>
        /// Само значение
        /// </summary>
        public Object Value;
        /// <summary>
        /// Идентификатор справочника
        /// </summary>
        public int PropID;
        /// <summary>
        /// Вес значения свойства
        /// </summary>
        public int Weight;
    }
}
