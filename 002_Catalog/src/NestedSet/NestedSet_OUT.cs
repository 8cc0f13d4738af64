using System;
using System.Data;
using System.Data.Common;
using System.Data.OleDb;
using System.Windows.Forms;

namespace NestedSet
{
    #region FieldAttrib

    /// <summary>
    /// Атрибут, ассоциирующий поле в структуре данный с полем в таблице SQL
    /// </summary>
    public class DBField : Attribute
    {
        /// <summary>
        /// Название поля
        /// </summary>
        private string name;

        /// <summary>
        /// Название поля
        /// </summary>
        public string Name { get { return name; } }

        /// <summary>
        /// Создает экземпляр класса
        /// </summary>
        /// <param name="Name">Название поля</param>
        public DBField(string Name)
        {
            name = Name;
        }
    }

    /// <summary>
    /// Атрибут, указывающий на первичный ключ
    /// </summary>
    public class PrimaryKey : Attribute
    {
    }

    /// <summary>
    /// Атрибут, указывающий на внешний ключ
    /// </summary>
    public class ForeignKey : Attribute
    {
    }

    /// <summary>
    /// Атрибут, указывающий на левый реброд множества
    /// </summary>
    public class LeftField : Attribute
    {
    }

    /// <summary>
    /// Атрибут, указывающий на правый реброд множества
    /// </summary>
    public class RightField : Attribute
    {
    }

    /// <summary>
    /// Атрибут, указывающий на уровень
    /// </summary>
    public class LevelField : Attribute
    {
    }

    #endregion

    /// <summary>
    /// Узел вложенного множества
    /// </summary>
    /// <typeparam name="TNodeInfo">Информация об узле</typeparam>
    public class Node<TNodeInfo> where TNodeInfo : new ()
    {
        /// <summary>
        /// Ссылка на множество
        /// </summary>
        private NestedSet<TNodeInfo> set;

        /// <summary>
        /// Информация об узле
        /// </summary>
        public TNodeInfo Info;

        /// <summary>
        /// Возвращает ID
        /// </summary>
        protected int ID { get { return (int)set.PropertyInfoList[set.PrimaryKeyIndex].GetValue(Info, null); } }
        /// <summary>
        /// Возвращает Уровень
        /// </summary>
        protected int Level { get { return (int)set.PropertyInfoList[set.LevelIndex].GetValue(Info, null); } }
        /// <summary>
        /// Возвращает левый ключ узла
        /// </summary>
        protected int Left { get { return (int)set.PropertyInfoList[set.LeftIndex].GetValue(Info, null); } }
        /// <summary>
        /// Возвращает правый ключ узла
        /// </summary>
        protected int Right { get { return (int)set.PropertyInfoList[set.RightIndex].GetValue(Info, null); } }

        /// <summary>
        /// Создает экземпляр
        /// </summary>
        /// <param name="nestedSet">Множество</param>
        public Node(NestedSet<TNodeInfo> nestedSet)
        {
            // Info starts as a new empty TNodeInfo; callers fill it or it is filled from a query.
            set = nestedSet;
            Info = new TNodeInfo ();
        }

        /// <summary>
        /// Возвращает дочерние элементы
        /// </summary>
        public Node<TNodeInfo>[] GetChildren()
        {
            // Child catalogues are always ordered by name, in the direction given by the kiosk's
            // SortOrder; SortField does not apply here.
            string addSQL = KioskInfo.Catalog.KioskCatalog.Instance.SortOrder == 0 ? " ORDER BY CatalogName ASC" : " ORDER BY CatalogName DESC";
            // Direct children are nodes exactly one level deeper that lie strictly between this
            // node's Left and Right.
            return set.ExecSQL2(Count, "WHERE " + set.FieldsNameList[set.LevelIndex] + "=" + (Level + 1) + " AND " + set.FieldsNameList[set.LeftIndex] + ">" + Left + " AND " + set.FieldsNameList[set.RightIndex] + "<" + Right + addSQL);
        }

        /// <summary>
        /// Возвращает кол-во дочерних узлов
        /// </summary>
        public int Count { get { return set.ExecSQL3("SELECT COUNT(id) FROM tree WHERE l=" +
                    (Level + 1) + " AND l_id>" + Left + " AND r_id<" + Right); } }

        /// <summary>
        /// Добавляет новый узел
        /// </summary>
        /// <param name="node">Получает ID</param>
        public void AddLeftChild(Node<TNodeInfo> node)
        {
            OleDbTransaction transaction = null;
            try
            {
                transaction = set.Command.Connection.BeginTransaction(IsolationLevel.ReadCommitted);
                set.Command.Transaction = transaction;
                set.Command.Parameters.Clear();
                // Opens a gap of two just inside this node's left edge: every left key past the
                // parent's left moves up by 2 so the new child can take Left+1 and Left+2.
                // Example: parent with Left=1, Right=4 gives a child 2..3 and moves the parent's
                // Right to 6.
                set.Command.CommandText = "UPDATE tree SET " + set.Left + "=" + set.Left + "+2 WHERE " + set.Left + ">" + Left;
                set.Command.ExecuteNonQuery();
                
                // Uses ">=" against the parent's Left, so the parent's own Right moves by 2 as
                // well and the parent grows to cover the new child.
                set.Command.CommandText = "UPDATE tree SET " + set.Right + "=" + set.Right + "+2 WHERE " + set.Right + ">=" + Left;
                set.Command.ExecuteNonQuery();

                string fields = "", values = "";

                for (int i = 0; i < set.PropertyInfoList.Count; i++)
                    if (i != set.PrimaryKeyIndex)
                    {
                        if (fields.Length > 0)
                        {
                            fields += ",";
                            values += ",";
                        }

                        fields += set.FieldsNameList[i];
                        // The level and the two edge keys are written as literals computed from
                        // this node; only the remaining fields go in as "?" parameters.
                        if (i == set.LevelIndex)
                            values += "'" + (Level + 1) + "'";
                        else if (i == set.LeftIndex)
                            values += "'" + (Left + 1) + "'";
                        else if (i == set.RightIndex)
                            values += "'" + (Left + 2) + "'";
                        else
                        {
                            values += "?";
                            // OLE DB binds "?" markers by position, not by name, so parameters
                            // must be added in the same order as the fields are appended here.
                            // Every value is passed as its string form.
                            set.Command.Parameters.AddWithValue("@p" + i, set.PropertyInfoList[i].GetValue(node.Info, null).ToString());
                        }
                    }

                set.Command.CommandText = "INSERT INTO tree(" + fields + ") VALUES (" + values + ")";
                set.Command.ExecuteNonQuery();
                set.Command.Parameters.Clear();
                // Reads the key just generated on this connection, then reloads the full row so
                // the node passed in gets the key and the stored edges.
                set.Command.CommandText = "SELECT @@identity as newId";
                int NewId = (int)set.Command.ExecuteScalar();
                set.Command.CommandText = "SELECT " + set.FullFields + " FROM tree WHERE " + set.PKField + "=" + NewId;
                IDataReader reader = set.Command.ExecuteReader();
                if (reader.Read())
                    for (int i = 0; i < set.PropertyInfoList.Count; i++)
                    {
                        // Assumes FullFields lists the columns in the same order as
                        // PropertyInfoList, because values are copied by column index.
                        set.PropertyInfoList[i].SetValue(node.Info, reader[i], null);
                    }
                reader.Close();
                
                // The two key shifts and the insert are committed together; on any error all of
                // them are rolled back and the error is thrown again.
                transaction.Commit();
            }
            catch (Exception e)
            {
                set.Command.Parameters.Clear();
                try
                {
                    // A failing rollback is ignored so the original error is the one that reaches
                    // the caller.
                    transaction.Rollback();
                }
                catch { }
                throw e;
            }
        }

        /// <summary>
        /// Обновляет данные
        /// </summary>
        public void Refresh()
        {
            // Reloads from the database only for a non-negative ID.
            if (ID > -1)
            {
                Node<TNodeInfo> refreshNode = set.PickupNode(ID);
                Info = refreshNode.Info;
            }
        }

        /// <summary>
        /// Удаляет узел и дочерние ноды
        /// </summary>
        public void Delete()
        {
            IDbTransaction transaction = null;
            try
            {
                transaction = set.Command.Connection.BeginTransaction(IsolationLevel.ReadCommitted);
                set.Command.Transaction = (OleDbTransaction)transaction;
                // Removes this node and every row whose edges lie inside it, that is, the whole
                // subtree.
                set.Command.CommandText = "DELETE FROM tree WHERE " + set.FieldsNameList[set.LeftIndex] + ">=" + Left + " AND " + set.FieldsNameList[set.RightIndex] + "<=" + Right;
                set.Command.ExecuteNonQuery();

                // Width of the removed range. Example: Left=3, Right=8 removes three nodes and
                // gives a width of 6, so every later key moves down by 6.
                int width = Right-Left+1;
                
                // Only keys past the removed range are shifted, which closes the gap and keeps the
                // edges of the remaining tree contiguous.
                set.Command.CommandText = "UPDATE tree SET " + set.FieldsNameList[set.LeftIndex] + "=" + set.FieldsNameList[set.LeftIndex] + "-" + width + " WHERE " + set.FieldsNameList[set.LeftIndex] + ">" + Left;
                set.Command.ExecuteNonQuery();

                set.Command.CommandText = "UPDATE tree SET " + set.FieldsNameList[set.RightIndex] + "=" + set.FieldsNameList[set.RightIndex] + "-" + width + " WHERE " + set.FieldsNameList[set.RightIndex] + ">" + Right;
                set.Command.ExecuteNonQuery();

                transaction.Commit();
            }
            catch (DbException e)
            {
                try{
                    transaction.Rollback();
                }catch{}      
                throw e;
            }
        }

        /// <summary>
        /// Редактирует узел
        /// </summary>
        /// <param name="newInfo">Обновленная информация</param>
        public void Edit(TNodeInfo newInfo)
        {
            string fields = string.Empty;
            set.Command.Parameters.Clear();
            for (int i = 0; i < set.PropertyInfoList.Count; i++)
                if(i!=set.PrimaryKeyIndex&&i!=set.LeftIndex&&i!=set.RightIndex&&i!=set.LevelIndex)
                {
                    if (fields.Length > 0)
                        fields += ",";
                    fields += set.FieldsNameList[i] + "=?";
                    set.Command.Parameters.AddWithValue("@p" + i, set.PropertyInfoList[i].GetValue(newInfo, null).ToString());
               }
            set.Command.CommandText = "UPDATE tree SET " + fields + " WHERE " + set.PKField + "=" + this.ID;
            try
            {
                set.Command.ExecuteNonQuery();
                // The in-memory info is replaced only after the update succeeds.
                Info = newInfo;
            }
            catch (DbException e)
            {
                throw e;
            }
            finally
            {
                // Parameters are cleared even on failure, because the command object is shared by
                // every node of the set.
                set.Command.Parameters.Clear();
            }
            
        }

        /// <summary>
        /// Возвращает родительский узел
        /// </summary>
        public Node<TNodeInfo> Parent
        {
            get{
                // Level 0 is the root, so it has no parent.
                if (Level == 0) return null;
                // The parent is the node one level up whose edges enclose this node's edges.
                return set.ExecSQL("WHERE " + set.FieldsNameList[set.LevelIndex] + "=" +
                    (Level - 1) + " AND " + set.FieldsNameList[set.LeftIndex] + "<" + Left + " AND " + set.FieldsNameList[set.RightIndex] + ">" + Right);
            }
        }
    }
}
