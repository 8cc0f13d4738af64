using System;
using System.Collections.Generic;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Reflection;

namespace NestedSet
{
    /// <summary>
    /// Вложенное множество, хранимое в таблице tree
    /// </summary>
    /// <typeparam name="TNodeInfo">Информация об узле</typeparam>
    public class NestedSet<TNodeInfo> where TNodeInfo : new()
    {
        /// <summary>
        /// Команда, общая для всех узлов множества
        /// </summary>
        public OleDbCommand Command;

        /// <summary>
        /// Свойства, помеченные атрибутом DBField, в порядке объявления
        /// </summary>
        public List<PropertyInfo> PropertyInfoList = new List<PropertyInfo>();

        /// <summary>
        /// Названия полей в том же порядке
        /// </summary>
        public List<string> FieldsNameList = new List<string>();

        /// <summary>
        /// Индексы первичного ключа, левого и правого ребра и уровня
        /// </summary>
        public int PrimaryKeyIndex = -1, LeftIndex = -1, RightIndex = -1, LevelIndex = -1;

        /// <summary>
        /// Создает экземпляр
        /// </summary>
        /// <param name="connection">Соединение с базой</param>
        public NestedSet(OleDbConnection connection)
        {
            Command = new OleDbCommand("", connection);
            foreach (PropertyInfo property in typeof(TNodeInfo).GetProperties())
            {
                DBFieldAttribute dbField = (DBFieldAttribute)Attribute.GetCustomAttribute(property, typeof(DBFieldAttribute));
                if (dbField == null)
                    continue;
                if (Attribute.IsDefined(property, typeof(PrimaryKeyAttribute)))
                    PrimaryKeyIndex = PropertyInfoList.Count;
                if (Attribute.IsDefined(property, typeof(LeftFieldAttribute)))
                    LeftIndex = PropertyInfoList.Count;
                if (Attribute.IsDefined(property, typeof(RightFieldAttribute)))
                    RightIndex = PropertyInfoList.Count;
                if (Attribute.IsDefined(property, typeof(LevelFieldAttribute)))
                    LevelIndex = PropertyInfoList.Count;
                PropertyInfoList.Add(property);
                FieldsNameList.Add(dbField.FieldName);
            }
        }

        /// <summary>
        /// Поле первичного ключа
        /// </summary>
        public string PKField { get { return FieldsNameList[PrimaryKeyIndex]; } }
        /// <summary>
        /// Поле левого ребра
        /// </summary>
        public string Left { get { return FieldsNameList[LeftIndex]; } }
        /// <summary>
        /// Поле правого ребра
        /// </summary>
        public string Right { get { return FieldsNameList[RightIndex]; } }
        /// <summary>
        /// Все поля в порядке PropertyInfoList
        /// </summary>
        public string FullFields { get { return string.Join(",", FieldsNameList.ToArray()); } }

        /// <summary>
        /// Возвращает корень (узел уровня 0)
        /// </summary>
        public Node<TNodeInfo> GetRoot()
        {
            return ExecSQL("WHERE " + FieldsNameList[LevelIndex] + "=?", 0);
        }

        /// <summary>
        /// Возвращает узел по ID или null
        /// </summary>
        public Node<TNodeInfo> PickupNode(int id)
        {
            return ExecSQL("WHERE " + PKField + "=?", id);
        }

        /// <summary>
        /// Возвращает первый узел, отвечающий условию, или null
        /// </summary>
        public Node<TNodeInfo> ExecSQL(string where, params object[] values)
        {
            Node<TNodeInfo>[] nodes = ExecSQL2(1, where, values);
            return nodes.Length > 0 ? nodes[0] : null;
        }

        /// <summary>
        /// Возвращает целое значение запроса
        /// </summary>
        public int ExecSQL3(string sql)
        {
            Command.CommandText = sql;
            try
            {
                return (int)Command.ExecuteScalar();
            }
            catch (DbException e)
            {
                throw e;
            }
        }

        /// <summary>
        /// Возвращает не более count узлов, отвечающих условию; значения передаются параметрами
        /// </summary>
        public Node<TNodeInfo>[] ExecSQL2(int count, string where, params object[] values)
        {
            List<Node<TNodeInfo>> nodes = new List<Node<TNodeInfo>>();
            Command.Parameters.Clear();
            foreach (object value in values)
                Command.Parameters.AddWithValue("@p", value);
            Command.CommandText = "SELECT " + FullFields + " FROM tree " + where;
            try
            {
                IDataReader reader = Command.ExecuteReader();
                while (nodes.Count < count && reader.Read())
                {
                    Node<TNodeInfo> node = new Node<TNodeInfo>(this);
                    for (int i = 0; i < PropertyInfoList.Count; i++)
                        if (!(reader[i] is DBNull))
                            PropertyInfoList[i].SetValue(node.Info, reader[i], null);
                    nodes.Add(node);
                }
                reader.Close();
            }
            catch (DbException e)
            {
                throw e;
            }
            finally
            {
                Command.Parameters.Clear();
            }
            return nodes.ToArray();
        }
    }
}
