/*
 * Builds the kiosk's main window, titled with the configured instance name, holding one button
 * that opens the administration form through KioskCatalog.Instance.
 */
using System.Windows.Forms;
using KioskInfo.Catalog;

namespace KioskInfo.User
{
    /// <summary>
    /// Главное окно киоска
    /// </summary>
    public class FormUser : Form
    {
        private static FormUser instance;

        /// <summary>
        /// Окно, открытое последним
        /// </summary>
        public static FormUser Instance { get { return instance; } }

        public FormUser()
        {
            // Each new window overwrites the shared reference, so Instance returns the most
            // recently constructed one.
            instance = this;
            Text = Config.Instance.InstanceName;
            Button admin = new Button();
            admin.Text = "Администрирование";
            admin.AutoSize = true;
            admin.Click += delegate { KioskCatalog.Instance.ShowAdminForm(); };
            Controls.Add(admin);
        }
    }
}
