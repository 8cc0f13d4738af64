/*
 * Checks reading config.xml and resolving paths against Config.Path, refusal of a missing database
 * file, the on/off text of the boolean converter, and image sizes read from the pictures folder.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using KioskInfo;
using Xunit;

public class SettingsTests : IDisposable
{
    private readonly Kiosk kiosk = new Kiosk();

    public void Dispose() { kiosk.Dispose(); }

    [Fact]
    public void ConfigIsReadFromFileResolvesPathsAndRefusesAMissingDatabase()
    {
        Config.Reload();
        Assert.Equal("Киоск №1", Config.GetClone().InstanceName);
        Assert.Equal("Киоск №1", Config.Instance.InstanceName);
        // A relative directory is resolved under the kiosk folder and ends with "/"; an absolute
        // path comes back unchanged.
        Assert.Equal(Path.Combine(kiosk.Dir, "orders") + "/", Config.GetAbsolutePath(Config.Instance.OrderXMLDir));
        Assert.Equal("/tmp/x", Config.GetAbsolutePath("/tmp/x"));
        Config.Instance.DBFileName = "./none.mdb";
        // Pointing DBFileName at a file that does not exist makes building the connection string
        // throw.
        Assert.Throws<ApplicationException>(() => Config.Instance.GetDBConnectionString());
    }

    [Fact]
    public void BooleanConverterShowsOnAndOff()
    {
        BooleanTypeConverter converter = new BooleanTypeConverter();
        Assert.Equal("Вкл.", converter.ConvertTo(null, null, true, typeof(string)));
        Assert.Equal("Выкл.", converter.ConvertTo(null, null, false, typeof(string)));
        Assert.Equal(true, converter.ConvertFrom(null, null, "Вкл."));
        // Only "Вкл." converts to true; any other text, here "да", gives false.
        Assert.Equal(false, converter.ConvertFrom(null, null, "да"));
    }

    [Fact]
    public void ImageSizeIsReadFromTheLibraryOrZeroWhenMissing()
    {
        Directory.CreateDirectory(Path.Combine(kiosk.Dir, "pictures"));
        using (Bitmap bitmap = new Bitmap(3, 2))
            bitmap.Save(Path.Combine(kiosk.Dir, "pictures", "milk.png"), ImageFormat.Png);
        // A bare file name is looked up in the pictures folder, a full path is used as given, and
        // a missing file gives a 0 × 0 size.
        Assert.Equal(new Size(3, 2), kiosk.Catalog.GetImageSize("milk.png"));
        Assert.Equal(new Size(3, 2), kiosk.Catalog.GetImageSize(Path.Combine(kiosk.Dir, "pictures", "milk.png")));
        Assert.Equal(new Size(0, 0), kiosk.Catalog.GetImageSize("none.png"));
    }
}
