/*
 * Drives the admin form the way a user would. The form opens owned by a shown user window and
 * lists the root catalogues in its tree. Button clicks add a subcatalogue and a product to the
 * selected catalogue, and edited settings are saved to the config file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using KioskInfo;
using KioskInfo.Admin;
using KioskInfo.User;
using NestedSet;
using Xunit;

public class FormAdminTests : IDisposable
{
    private readonly Kiosk kiosk = new Kiosk();

    public void Dispose() { kiosk.Dispose(); }

    /// <summary>
    /// Yields every control under parent depth-first, each one before its children, so controls
    /// nested in tabs and panels are found.
    /// </summary>
    private static IEnumerable<Control> All(Control parent)
    {
        foreach (Control control in parent.Controls)
        {
            yield return control;
            foreach (Control child in All(control))
                yield return child;
        }
    }

    private static void Click(Form form, string text)
    {
        // Single throws unless exactly one button carries the text.
        All(form).OfType<Button>().Single(b => b.Text == text).PerformClick();
    }

    [Fact]
    public void AdminFormShowsTheTreeAndStoresCatalogueProductAndSettingsEdits()
    {
        Node<KioskInfo.Catalog.CatalogInfo> root = kiosk.Catalog.set.GetRoot();
        kiosk.AddChild(root, "Продукты");
        kiosk.AddChild(root, "Напитки");
        using (FormUser user = new FormUser())
        {
            user.Show();
            kiosk.Catalog.ShowAdminForm();
            FormAdmin admin = (FormAdmin)user.OwnedForms.Single();
            TreeView tree = All(admin).OfType<TreeView>().Single();
            Assert.Equal(new[] { "Напитки", "Продукты" }, tree.Nodes[0].Nodes.Cast<TreeNode>().Select(n => n.Text));

            tree.SelectedNode = tree.Nodes[0].Nodes[0];
            // The only text box placed in a flow panel is the catalogue name box.
            All(admin).OfType<TextBox>().Single(t => t.Parent is FlowLayoutPanel).Text = "Чай";
            Click(admin, "Добавить подкаталог");
            kiosk.Catalog.SortOrder = 0;
            KioskInfo.Catalog.Catalog drinks = kiosk.Catalog.RootCatalogs.Get(0);
            Assert.Equal("Чай", drinks.SubCatalogs.Get(0).Info.Name);

            // Adding a catalogue rebuilds the tree and selects the root, so drinks has to be
            // selected again.
            tree.SelectedNode = tree.Nodes[0].Nodes[0];
            Click(admin, "Добавить товар");
            Assert.Equal(1, kiosk.Catalog.product.Count(drinks.Info.ID));

            All(admin).OfType<TabControl>().Single().SelectedIndex = 1;
            PropertyGrid settings = All(admin).OfType<PropertyGrid>().Single(g => g.SelectedObject is Config);
            ((Config)settings.SelectedObject).InstanceName = "Киоск №2";
            Click(admin, "Сохранить настройки");
            // Reload reads the file back, so the new name shows that it was saved and not only
            // changed in memory.
            Config.Reload();
            Assert.Equal("Киоск №2", Config.Instance.InstanceName);
            admin.Close();
        }
    }
}
