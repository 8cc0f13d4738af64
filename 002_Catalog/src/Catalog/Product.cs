using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Data.SqlClient;

using KioskInfo.Catalog;

namespace Catalog
{
	/// <summary>
	/// Обобщенный класс для работы с товарами
	/// </summary>

	public class Product<TProductInfo> where TProductInfo: IProductInfo, new()
	{
        /// <summary>
        /// Конструктор класса Product
        /// </summary>
        /// <param name="Command">
        /// Команда, с таблицей товаров и нестед сетом. 
        /// Класс не закрывает соединение с базой.
        /// </param>
        public Product(IDbCommand Command)
		{
			// сохраняем команду
			cmd = Command;
            // получаем тип информационного класса и его сведения о атрибутах
            Type infoType = typeof(TProductInfo);
            // The indexes found here are positions in this property array; later methods look
            // properties up by these indexes, so their own property lists must come out in the
            // same order.
            System.Reflection.PropertyInfo[] propList = infoType.GetProperties();
            // подсчитываем количество атрибутов, задающих отображение на поля базы данных
            int cnt = 0;
            // Sized for every property, but only the first count entries are filled: the positions
            // of properties that carry a DBField attribute, in property order.
            indexArray = new int[propList.Length];
            for (int i = 0; i < propList.Length; i++)
            {
                // если атрибут помечен как первичный ключ
                if (System.Attribute.IsDefined(propList[i], typeof(NestedSet.PrimaryKeyAttribute)))
                {
                    // если этот атрибут обнаружен первый раз
                    if (pkIndex == -1)
                    {      
                        // pkIndex points into the property list, not into indexArray.
                        pkIndex = i;
                        // получаем имя соответствующего поля
                        NestedSet.DBFieldAttribute attrDbField = 
                            (NestedSet.DBFieldAttribute) System.Attribute.GetCustomAttribute(propList[i], typeof(NestedSet.DBFieldAttribute));
                        // The key must also map to a column, or pkFieldName would stay unset for
                        // the WHERE clauses below.
                        if (attrDbField == null)
                            throw new CatalogException("Для поля, помеченного как первичный ключ, отсутствует привязка к полю таблицы");
                        pkFieldName = attrDbField.FieldName;
                    }
                    else
                        throw new CatalogException("Более чем одно поле помечено как первичный ключ");
                }
                // если атрибут помечен как вторичный ключ
                if (System.Attribute.IsDefined(propList[i], typeof(NestedSet.ForeignKeyAttribute)))
                {
                    // если этот атрибут обнаружен первый раз
                    if (fkIndex == -1)
                    {      
                        // fkFieldName is the column that GetAll and Count filter on by catalog ID.
                        fkIndex = i;
                        // получаем имя соответствующего поля
                        NestedSet.DBFieldAttribute attrDbField = 
                            (NestedSet.DBFieldAttribute) System.Attribute.GetCustomAttribute(propList[i], typeof(NestedSet.DBFieldAttribute));
                        if (attrDbField == null)
                            throw new CatalogException("Для поля, помеченного как вторичный ключ, отсутствует привязка к полю таблицы");
                        fkFieldName = attrDbField.FieldName;
                    }
                    else
                        throw new CatalogException("Более чем одно поле помечено как вторичный ключ");
                }                
                // сохраняем индекс найденного атрибута для будущих операций
                NestedSet.DBFieldAttribute dbField =
                    (NestedSet.DBFieldAttribute) System.Attribute.GetCustomAttribute(propList[i], typeof(NestedSet.DBFieldAttribute));
                // The key properties are included here too, so AddNew and Set have to skip pkIndex
                // themselves.
                if (dbField != null)
                {
                    indexArray[cnt] = i;
                    cnt ++;
                }
            }
            // если первичный или вторичный ключ не задан
            if (pkIndex == -1 || fkIndex == -1)
                throw new CatalogException("Не задан первичный или вторичный ключ");
            // сохраняем количество полей, на которые ссылается нестед сет
            count = cnt;
		}

        /// <summary>
        /// Добавить новый товар
        /// </summary>
        /// <param name="info">
        /// Информация о товаре. Поле ID заполняется после выполнения функции.
        /// </param>
        public void AddNew(TProductInfo info)
		{
          	// Starts as null so that the catch block can be reached even when BeginTransaction
          	// itself throws.
          	IDbTransaction trn = null;
            try
            {
                // The insert and the identity read share one transaction, so the new ID is read
                // before anything is committed.
                trn = cmd.Connection.BeginTransaction(IsolationLevel.ReadCommitted);
                // The command runs under the connection's transaction only once it is attached to
                // it.
                cmd.Transaction = trn;
                // создаем рефлектор для информационного класса
                Type aType = info.GetType();
                // The indexes were taken from typeof(TProductInfo), so they line up only while the
                // runtime type of info lists its properties the same way.
                System.Reflection.PropertyInfo[] propList = aType.GetProperties();
                string fields = string.Empty;
                string values = string.Empty;
                for (int i = 0; i < count; i++)
                {
                    // если этот атрибут не истолковывается как первичный ключ
                    if (indexArray[i] != pkIndex)
                    {
                        // определяем имя поля для одного из этих атрибутов
                        NestedSet.DBFieldAttribute attrDbField =
                            (NestedSet.DBFieldAttribute)System.Attribute.GetCustomAttribute(propList[indexArray[i]], typeof(NestedSet.DBFieldAttribute));
                        if (attrDbField != null)
                        {
                            if (fields.Length > 0)
                                fields += ",";
                            fields += attrDbField.FieldName;

                            if (values.Length > 0)
                                values += ",";
                            // Every value is written as a quoted string literal, and a null value
                            // becomes ''. For example, O'Neil becomes 'O''Neil'.
                            values += "'" + Escape(propList[indexArray[i]].GetValue(info, null)) + "'";
                        }
                    }
                }

                // The key column is left out so that the database assigns it.
                cmd.CommandText = "INSERT INTO products(" + fields + ") VALUES(" + values + ")";
                cmd.ExecuteNonQuery();
                cmd.CommandText = "SELECT @@identity as newId";
                // The unboxing cast needs the provider to return the identity as an Int32.
                int newID = (int)cmd.ExecuteScalar();
                // заполняем первичный ключ
                propList[pkIndex].SetValue(info, newID, null);
                trn.Commit();
            }
            catch (Exception e)
            {
                // Failures of the rollback are swallowed so that the original exception is the one
                // that propagates. When BeginTransaction failed, trn is null and this throws into
                // the empty catch.
                try
                {
                    trn.Rollback();
                }
                catch { }
                throw e;
            }
        }

        /// <summary>
        /// Удалить товар
        /// </summary>
        /// <param name="ID">ID удаляемого товара</param>
        public void Remove(int ID)
		{
			try
			{
				// Only the products row is deleted here.
				cmd.CommandText = "DELETE FROM products WHERE " + pkFieldName + "=" + ID.ToString();
				cmd.ExecuteNonQuery();
			}
			catch (DbException e)
			{
				throw e;
			}
		}

		/// <summary>
		/// Получить информацию о товаре
		/// </summary>
		/// <param name="info">Заполненная информация по товару</param>
		public void Get(ref TProductInfo info)
        {
            string fields = string.Empty;
            // создаем рефлектор для информационного класса
            Type aType = info.GetType();
            System.Reflection.PropertyInfo[] propList = aType.GetProperties();
            // The column list is built in indexArray order, so reader column i belongs to property
            // indexArray[i]. Columns that are DBNull leave the property at its current value.
            for (int i = 0; i < count; i++)
            {
                // определяем имя поля для одного из этих атрибутов
                NestedSet.DBFieldAttribute attrDbField =
                    (NestedSet.DBFieldAttribute)System.Attribute.GetCustomAttribute(propList[indexArray[i]], typeof(NestedSet.DBFieldAttribute));
                if (attrDbField != null)
                {
                    if (fields.Length > 0)
                        fields += ",";
                    fields += attrDbField.FieldName;
                }
            }
            // формируем команду
            cmd.CommandText = "SELECT " + fields + " FROM products WHERE " + pkFieldName +
                        "=" + propList[pkIndex].GetValue(info, null);
            // получаем данные
            try
            {
                // The reader has to be closed before cmd is reused. If no row matches, info is
                // left as it was.
                IDataReader reader = cmd.ExecuteReader();
                // если удалось считать данные
                if (reader.Read())
                {
                    // копируем данные в выходную переменную
                    for (int i = 0; i < count; i++)
                    {
                        // если данные существуют
                        if (!(reader[i] is DBNull))
                            propList[indexArray[i]].SetValue(info, reader[i], null);
                    }
                }
                // закрываем читатель данных
                reader.Close();
            }
            catch (DbException e)
            {
                throw e;
            }
        }

		/// <summary>
		/// Сохранить информацию о товаре
		/// </summary>
		/// <param name="info">Информация по товару</param>
		public void Set(TProductInfo info)
        {
            // создаем рефлектор для информационного класса
            Type aType = info.GetType();
            System.Reflection.PropertyInfo[] propList = aType.GetProperties();
            string fields = string.Empty;
            for (int i = 0; i < count; i++)
            {
                // если этот атрибут не истолковывается как первичный ключ
                if (indexArray[i] != pkIndex)
                {
                    // определяем имя поля для одного из этих атрибутов
                    NestedSet.DBFieldAttribute attrDbField =
                        (NestedSet.DBFieldAttribute)System.Attribute.GetCustomAttribute(propList[indexArray[i]], typeof(NestedSet.DBFieldAttribute));
                    if (attrDbField != null)
                    {
                        if (fields.Length > 0)
                            fields += ", ";
                        fields += attrDbField.FieldName + "='" + Escape(propList[indexArray[i]].GetValue(info, null)) + "'";
                    }
                }
            }
            // формируем команду
            cmd.CommandText = "UPDATE products SET " + fields + " WHERE " + pkFieldName +
                        "=" + propList[pkIndex].GetValue(info, null).ToString();
            // записываем данные
            try
            {
                cmd.ExecuteNonQuery();
            }
            catch (DbException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Получить информацию по всем товарам
        /// </summary>
        /// <param name="catalogID">ID каталога товаров</param>
        /// <returns>Информационные классы по всем товарам</returns>
        public TProductInfo[] GetAll(int catalogID)
        {
            // Count overwrites cmd.CommandText, so it has to run before the SELECT is built. Its
            // result fixes the size of the array.
            int cnt = Count(catalogID);
            TProductInfo[] infoList = null;
            string fields = string.Empty;
            // создаем рефлектор для информационного класса
            Type aType = typeof(TProductInfo);
            System.Reflection.PropertyInfo[] propList = aType.GetProperties();
            // задаем список полей для выборки
            for (int i = 0; i < count; i++)
            {
                // определяем имя поля для одного из этих атрибутов
                NestedSet.DBFieldAttribute attrDbField =
                    (NestedSet.DBFieldAttribute)System.Attribute.GetCustomAttribute(propList[indexArray[i]], typeof(NestedSet.DBFieldAttribute));
                if (attrDbField != null)
                {
                    if (fields.Length > 0)
                        fields += ",";
                    fields += attrDbField.FieldName;
                }
            }
            // формируем команду
            cmd.CommandText = "SELECT " + fields + " FROM products WHERE " +
                        fkFieldName + "=" + catalogID;
            // задаем сортировку
            cmd.CommandText += " ORDER BY " + ( KioskCatalog.Instance.SortField == 0 ? " ShortName" : " Price");
            // SortField 0 sorts by ShortName and any other value sorts by Price. SortOrder 0 is
            // ascending and any other value is descending.
            cmd.CommandText += KioskCatalog.Instance.SortOrder == 0 ? " ASC" : " DESC";
            try
            {
                IDataReader reader = cmd.ExecuteReader();
                // создаем массив для хранения информации по товарам
                infoList = new TProductInfo[cnt];
                // Rows beyond cnt are ignored. If fewer rows come back, the remaining slots keep
                // their default value.
                for (int i = 0; reader.Read() && i < cnt; i++)
                {
                    // создаем новый информационный объект
                    infoList[i] = new TProductInfo();
                    // заполняем поля
                    for (int j = 0; j < count; j++)
                    {
                        // если данные существуют
                        if (!(reader[j] is System.DBNull))
                            propList[indexArray[j]].SetValue(infoList[i], reader[j], null);
                    }
                }
                reader.Close();
            }
            catch (DbException e)
            {
                throw e;
            }
            return infoList;
        }

		/// <summary>
		/// Получить количество товаров в заданном каталоге
		/// </summary>
        /// <param name="catalogID">ID каталога</param>
        /// <returns>Количество товаров</returns>
		public int Count(int catalogID)
		{
			cmd.CommandText = "SELECT COUNT(*) FROM products WHERE " +  
					fkFieldName + "=" + catalogID;
            int cnt = 0;
            try
            {
                // The cast needs COUNT(*) to come back as an Int32.
                cnt = (int)cmd.ExecuteScalar();
            }
            catch (DbException e)
            {
                throw e;
            }
            return cnt;
        }

		/// <summary>
		/// Найти товар по имени товара
		/// </summary>
		/// <param name="name">Имя товара</param>
		/// <param name="cnt">Количество найденных товаров</param>
		/// <returns>Информация по найденным товарам</returns>
		public TProductInfo[] Find(string name, ref int cnt)
		{
            // The name is matched as a substring. Apostrophes are escaped, but % and _ in the name
            // still act as LIKE wildcards.
            cmd.CommandText = "SELECT COUNT(*) FROM products WHERE ShortName LIKE '%" + Escape(name) + "%'";
            int cnt_ = 0;
            try
            {
                cnt_ = (int)cmd.ExecuteScalar();
            }
            catch (DbException e)
            {
                throw e;
            }
            // cnt reports the counted total, not the number of rows actually read below.
            cnt = cnt_;

            TProductInfo[] infoList = null;
            string fields = string.Empty;
            // создаем рефлектор для информационного класса
            Type aType = typeof(TProductInfo);
            System.Reflection.PropertyInfo[] propList = aType.GetProperties();
            // задаем список полей для выборки
            for (int i = 0; i < count; i++)
            {
                // определяем имя поля для одного из этих атрибутов
                NestedSet.DBFieldAttribute attrDbField =
                    (NestedSet.DBFieldAttribute)System.Attribute.GetCustomAttribute(propList[indexArray[i]], typeof(NestedSet.DBFieldAttribute));
                if (attrDbField != null)
                {
                    if (fields.Length > 0)
                        fields += ",";
                    fields += attrDbField.FieldName;
                }
            }
            // формируем команду
            cmd.CommandText = "SELECT " + fields + " FROM products WHERE ShortName LIKE '%" +
                        Escape(name) + "%'";

            // задаем сортировку
            cmd.CommandText += " ORDER BY " + (KioskCatalog.Instance.SortField == 0 ? " ShortName" : " Price");
            cmd.CommandText += KioskCatalog.Instance.SortOrder == 0 ? " ASC" : " DESC";
            try
            {
                IDataReader reader = cmd.ExecuteReader();
                // создаем массив для хранения информации по товарам
                infoList = new TProductInfo[cnt];
                for (int i = 0; reader.Read() && i < cnt; i++)
                {
                    // создаем новый информационный объект
                    infoList[i] = new TProductInfo();
                    // заполняем поля
                    for (int j = 0; j < count; j++)
                    {
                        // если данные существуют
                        if (!(reader[j] is System.DBNull))
                            propList[indexArray[j]].SetValue(infoList[i], reader[j], null);
                    }
                }
                reader.Close();
            }
            catch (DbException e)
            {
                throw e;
            }
            return infoList;
        }

        /// <summary>
        /// Найти товары по штрихкоду
        /// </summary>
        /// <param name="barcode">Штрихкод товара</param>
        /// <param name="cnt">Количество найденных товаров</param>
        /// <returns>Информация по найденным товарам</returns>
        public TProductInfo[] FindByBarcode(string barcode, ref int cnt)
		{
            // A barcode longer than 255 characters is cut to its first 255 and matched as a
            // prefix. A shorter one is matched whole, with no wildcard added.
            if (barcode.Length > 255)
                cmd.CommandText = "SELECT COUNT(*) FROM barcodes WHERE Barcode LIKE '" + Escape(barcode.Substring(0, 255)) + "%'";
            else 
                cmd.CommandText = "SELECT COUNT(*) FROM barcodes WHERE Barcode LIKE '" + Escape(barcode) + "'";
            // This counts rows in barcodes alone, without the join used by the select below.
            int cnt_ = 0;
            try
            {
                cnt_ = (int)cmd.ExecuteScalar();
            }
            catch (DbException e)
            {
                throw e;
            }

            TProductInfo[] infoList = null;
            string fields = string.Empty;
            // создаем рефлектор для информационного класса
            Type aType = typeof(TProductInfo);
            System.Reflection.PropertyInfo[] propList = aType.GetProperties();
            // задаем список полей для выборки
            for (int i = 0; i < count; i++)
            {
                // определяем имя поля для одного из этих атрибутов
                NestedSet.DBFieldAttribute attrDbField =
                    (NestedSet.DBFieldAttribute)System.Attribute.GetCustomAttribute(propList[indexArray[i]], typeof(NestedSet.DBFieldAttribute));
                if (attrDbField != null)
                {
                    if (fields.Length > 0)
                        fields += ",";
                    // The columns are qualified because products is joined with barcodes.
                    fields += "products." + attrDbField.FieldName;
                }
            }
            // формируем команду
            if (barcode.Length > 255)
                cmd.CommandText = "SELECT " + fields + " FROM barcodes INNER JOIN products ON products.ID=barcodes.ProductID WHERE barcodes.BarCode LIKE '" +
                        Escape(barcode.Substring(0, 255)) + "%'";
            else
                cmd.CommandText = "SELECT " + fields + " FROM barcodes INNER JOIN products ON products.ID=barcodes.ProductID WHERE barcodes.BarCode LIKE '" +
                        Escape(barcode) + "'";
            try
            {
                IDataReader reader = cmd.ExecuteReader();
                // создаем массив для хранения информации по товарам
                infoList = new TProductInfo[cnt_];
                int i = 0;
                while (reader.Read() && i < cnt_)
                {
                    // создаем новый информационный объект
                    infoList[i] = new TProductInfo();
                    // заполняем поля
                    for (int j = 0; j < count; j++)
                    {
                        // если данные существуют
                        if (!(reader[j] is System.DBNull))
                            propList[indexArray[j]].SetValue(infoList[i], reader[j], null);
                    }
                    i ++;
                }
                // Unlike Find, cnt here is the number of rows actually filled. Slots after it stay
                // at their default value.
                cnt = i;
                reader.Close();
            }
            catch (DbException e)
            {
                throw e;
            }
            return infoList;
        }

        /// <summary>
        /// Экранировать апострофы в значении для строкового литерала SQL
        /// </summary>
        private static string Escape(object value)
        {
            // The invariant culture keeps the decimal point fixed, so 12.5 is written as "12.5" in
            // any locale. Null becomes an empty string.
            return value == null ? string.Empty : Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture).Replace("'", "''");
        }
	
        private IDbCommand cmd;
        /// <summary>
        /// Имя первичного ключа
        /// </summary>
        private string pkFieldName;
        /// <summary>
        /// Имя вторичного ключа
        /// </summary>
        private string fkFieldName;

        /// <summary>
        /// Индекс атрибута, задающего первичный ключ
        /// </summary>
        private int pkIndex = -1;
        /// <summary>
        /// Индекс атрибута, задающего вторичный ключ
        /// </summary>
        private int fkIndex = -1;
        /// <summary>
        /// Массив индексов атрибутов, имеющих привязку к полям базы данных
        /// </summary>
        private int[] indexArray;
        /// <summary>
        /// Количество полей, на которые ссылается нестед сет
        /// </summary>
        private int count;
    }

    /// <summary>
    /// Thrown by the Product constructor when the key or column mapping of the info type is
    /// invalid.
    /// </summary>
    public class CatalogException : ApplicationException
    {
        public CatalogException() {}
        public CatalogException(string message) : base(message) {}
    }
}
