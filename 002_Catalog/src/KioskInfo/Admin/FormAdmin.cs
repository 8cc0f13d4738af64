/*
 * Lets an administrator edit the catalogue tree, the products of the selected catalogue and the
 * settings. Every catalogue and product change goes straight to KioskCatalog.Instance. Adding or
 * deleting a catalogue rebuilds the whole tree and selects the root, and selecting a node refills
 * the product list. The chosen product is edited in a property grid until it is saved. Settings
 * are edited on a copy of the config and take effect only when saved.
 */
using System;
using System.Windows.Forms;
using KioskInfo.Catalog;
using KioskInfo.User;
using NestedSet;

namespace KioskInfo.Admin
{
    /// <summary>
    /// Форма для редактирования каталога, товаров и настроек
    /// </summary>
    public class FormAdmin : Form
    {
        private TreeView tree = new TreeView();
        private TextBox catalogName = new TextBox();
        private ListBox products = new ListBox();
        private PropertyGrid product = new PropertyGrid();
        private PropertyGrid config = new PropertyGrid();

        public FormAdmin(FormUser owner)
        {
            // Setting Owner makes this form one of the user window's owned forms.
            Owner = owner;
            Text = "Администрирование";
            Width = 800;
            Height = 600;

            tree.Dock = DockStyle.Left;
            tree.Width = 250;
            tree.HideSelection = false;
            // Each selection copies the catalogue's name into the box and reloads the products of
            // that catalogue.
            tree.AfterSelect += delegate { catalogName.Text = SelectedNode.Info.Name; FillProducts(); };
            catalogName.Width = 200;
            FlowLayoutPanel catalogButtons = NewPanel(DockStyle.Top, catalogName);
            AddButton(catalogButtons, "Добавить подкаталог", AddCatalog);
            AddButton(catalogButtons, "Переименовать", RenameCatalog);
            AddButton(catalogButtons, "Удалить каталог", DeleteCatalog);

            products.Dock = DockStyle.Left;
            products.Width = 200;
            // List items are ProductInfo objects shown by their ShortName.
            products.DisplayMember = "ShortName";
            // The grid edits the selected ProductInfo object itself; changes reach the database
            // only through "Сохранить товар".
            products.SelectedIndexChanged += delegate { product.SelectedObject = products.SelectedItem; };
            product.Dock = DockStyle.Fill;
            FlowLayoutPanel productButtons = NewPanel(DockStyle.Bottom);
            AddButton(productButtons, "Добавить товар", AddProduct);
            AddButton(productButtons, "Сохранить товар", SaveProduct);
            AddButton(productButtons, "Удалить товар", DeleteProduct);

            config.Dock = DockStyle.Fill;
            // The grid gets a copy, so edits leave Config.Instance alone until they are saved.
            config.SelectedObject = Config.GetClone();
            FlowLayoutPanel configButtons = NewPanel(DockStyle.Bottom);
            AddButton(configButtons, "Сохранить настройки", SaveConfig);

            TabControl tabs = new TabControl();
            tabs.Dock = DockStyle.Fill;
            tabs.TabPages.Add("Каталог");
            tabs.TabPages.Add("Настройки");
            // Docking is laid out from the end of the collection backwards, so the button panels
            // take the top and bottom edges first, the tree and then the list take the left side,
            // and the Fill grid, listed first, gets what is left.
            tabs.TabPages[0].Controls.AddRange(new Control[] { product, products, tree, productButtons, catalogButtons });
            tabs.TabPages[1].Controls.AddRange(new Control[] { config, configButtons });
            Controls.Add(tabs);
            FillTree();
        }

        private static FlowLayoutPanel NewPanel(DockStyle dock, params Control[] controls)
        {
            FlowLayoutPanel panel = new FlowLayoutPanel();
            panel.Dock = dock;
            panel.AutoSize = true;
            panel.Controls.AddRange(controls);
            return panel;
        }

        private static void AddButton(Control panel, string text, EventHandler click)
        {
            Button button = new Button();
            button.Text = text;
            button.AutoSize = true;
            button.Click += click;
            panel.Controls.Add(button);
        }

        /// <summary>
        /// Выбранный каталог
        /// </summary>
        private Node<CatalogInfo> SelectedNode { get { return (Node<CatalogInfo>)tree.SelectedNode.Tag; } }

        /// <summary>
        /// Загружает дерево каталогов от корня и выбирает корень
        /// </summary>
        private void FillTree()
        {
            tree.Nodes.Clear();
            tree.Nodes.Add(NewTreeNode(KioskCatalog.Instance.set.GetRoot()));
            tree.ExpandAll();
            // Selecting the root raises AfterSelect, which refills the product list for it.
            tree.SelectedNode = tree.Nodes[0];
        }

        private static TreeNode NewTreeNode(Node<CatalogInfo> node)
        {
            TreeNode treeNode = new TreeNode(node.Info.Name);
            treeNode.Tag = node;
            // Each child's whole subtree is built before the next child is added, in the order
            // GetChildren returns them.
            foreach (Node<CatalogInfo> child in node.GetChildren())
                treeNode.Nodes.Add(NewTreeNode(child));
            return treeNode;
        }

        private void AddCatalog(object sender, EventArgs e)
        {
            Node<CatalogInfo> child = new Node<CatalogInfo>(KioskCatalog.Instance.set);
            child.Info.Name = catalogName.Text;
            SelectedNode.AddLeftChild(child);
            // Rebuilding shows the new node but moves the selection back to the root.
            FillTree();
        }

        private void RenameCatalog(object sender, EventArgs e)
        {
            CatalogInfo info = (CatalogInfo)SelectedNode.Info.Clone();
            info.Name = catalogName.Text;
            // Edit takes a new info object, so the change is made on a clone; only the node's text
            // is updated, which keeps the current selection.
            SelectedNode.Edit(info);
            tree.SelectedNode.Text = info.Name;
        }

        private void DeleteCatalog(object sender, EventArgs e)
        {
            SelectedNode.Delete();
            FillTree();
        }

        /// <summary>
        /// Загружает товары выбранного каталога
        /// </summary>
        private void FillProducts()
        {
            products.Items.Clear();
            products.Items.AddRange(KioskCatalog.Instance.product.GetAll(SelectedNode.Info.ID));
            // The grid is cleared, since the object it showed is no longer in the list.
            product.SelectedObject = null;
        }

        private void AddProduct(object sender, EventArgs e)
        {
            ProductInfo info = new ProductInfo();
            info.CatalogID = SelectedNode.Info.ID;
            info.ShortName = "Новый товар";
            KioskCatalog.Instance.product.AddNew(info);
            FillProducts();
        }

        private void SaveProduct(object sender, EventArgs e)
        {
            KioskCatalog.Instance.product.Set((ProductInfo)product.SelectedObject);
            FillProducts();
        }

        private void DeleteProduct(object sender, EventArgs e)
        {
            int id = ((ProductInfo)product.SelectedObject).ID;
            KioskCatalog.Instance.product.Remove(id);
            // The product's property values are removed with it, by the same ID.
            KioskCatalog.Instance.productProperties.Clear(id);
            FillProducts();
        }

        private void SaveConfig(object sender, EventArgs e)
        {
            // The edited copy is handed to NewConfig and Config.Instance is written to file; the
            // grid then gets a fresh copy.
            Config.NewConfig((Config)config.SelectedObject);
            Config.Instance.Save();
            config.SelectedObject = Config.GetClone();
        }
    }
}
