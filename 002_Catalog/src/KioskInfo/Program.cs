/*
 * Points Config at the program's own folder before Config.Instance is first read, opens the
 * database, and runs the user window, closing the connection once the window exits.
 */
using System;
using System.Data.OleDb;
using System.Windows.Forms;
using KioskInfo.Catalog;
using KioskInfo.User;

namespace KioskInfo
{
    static class Program
    {
        /// <summary>
        /// Открывает БД, названную в config.xml, и показывает окно киоска
        /// </summary>
        [STAThread]
        static void Main()
        {
            Config.Path = Application.StartupPath;
            OleDbConnection connection;
            try
            {
                connection = new OleDbConnection(Config.Instance.GetDBConnectionString());
            }
            catch (ApplicationException e)
            {
                // A missing database file is reported in a message box, and the program ends
                // without opening a window.
                MessageBox.Show(e.Message, "Ошибка", MessageBoxButtons.OK, MessageBoxIcon.Error);
                return;
            }
            connection.Open();
            // The catalogue object is not kept here; forms and orders reach it through
            // KioskCatalog.Instance.
            new KioskCatalog(connection);
            Application.Run(new FormUser());
            connection.Close();
        }
    }
}
