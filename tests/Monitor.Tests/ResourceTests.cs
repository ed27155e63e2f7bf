/*
 * Checks that the resources built into the program load. Every static Bitmap, Icon and string
 * property of the Resources class must return a value. Each listed form's own resource set must
 * hold the image lists and icons its designer code reads, looked up with a ResourceManager on the
 * program's assembly under the form's full type name. Image lists are rebuilt from their stored
 * ImageStream and counted.
 */
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Resources;
using System.Windows.Forms;
using Xunit;

namespace Monitor.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void EveryResourceTheProgramNamesLoads()
        {
            // The generated Resources accessors are static and non-public, hence these binding
            // flags; the type filter leaves out its ResourceManager and Culture properties.
            var properties = typeof(Resources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(Bitmap) || p.PropertyType == typeof(Icon) || p.PropertyType == typeof(string))
                .ToList();

            // Requiring more than 200 properties keeps the null check below from passing on an
            // empty list.
            Assert.True(properties.Count > 200);
            // On failure the message lists the names of properties that returned null.
            Assert.Empty(properties.Where(p => p.GetValue(null) == null).Select(p => p.Name));
            Assert.Equal(new Size(24, 24), Resources.apartment_fill_24x24.Size);
        }

        [Fact]
        public void FormsReadTheirOwnResources()
        {
            UiThread.Run(() =>
            {
                using (var step = new frmDatabaseStep03())
                {
                    Assert.Equal(32, step.Icon.Width);
                }

                // Each image list as its form's designer reads it: the stream, then a key for its last image
                var imageLists = new (string Form, string List, int Images)[]
                {
                    ("Monitor.frmMonitor", "ImgLibrary", 10), ("Monitor.frmMonitor", "imgTabContent", 11),
                    ("Monitor.frmDocKey", "ImageListDocs", 3), ("Monitor.frmTabDocNFePendCTe", "ImageListDocs", 17),
                    ("Monitor.frmTabDocNFeRptInCTe", "ImageListDocs", 19), ("Monitor.frmTabPortaria", "imageListDocs", 2),
                    ("Monitor.DriverManager.frmTruckManager", "imageList01", 1), ("Monitor.DriverManager.frmDriverManager", "imageList01", 1),
                    ("Monitor.TabData.TabStorage.frmTabStorage", "ImageListDocs", 1), ("Monitor.DRASATOR.frmDocPortaria", "imageList01", 1),
                    ("monitor.frmProcess", "ImageListObject", 1), ("manager.fiscal.io.frmDriverCreate", "imageList01", 1),
                    ("manager.fiscal.io.frmTruckCreate", "imageList01", 1),
                };
                foreach (var item in imageLists)
                {
                    var resources = new ResourceManager(item.Form, typeof(Resources).Assembly);
                    using (var list = new ImageList())
                    {
                        // The designer stores each image list under "<list>.ImageStream"; the cast
                        // fails if the entry is missing or of another type.
                        list.ImageStream = (ImageListStreamer)resources.GetObject(item.List + ".ImageStream");
                        // SetKeyName on the last expected index throws if the stream holds fewer
                        // images, and the count check catches extra ones.
                        list.Images.SetKeyName(item.Images - 1, "last");
                        Assert.Equal(item.Images, list.Images.Count);
                    }
                }

                foreach (var form in new[] { "Monitor.frmMonitor", "Monitor.frmDocKey", "Monitor.DriverManager.frmTruckManager", "Monitor.DriverManager.frmDriverManager",
                    "Monitor.TabData.TabStorage.frmTabStorage", "Monitor.DRASATOR.frmDocPortaria", "monitor.frmProcess", "Monitor.frmSalesAction_bkp",
                    "manager.fiscal.io.frmStepItem", "manager.fiscal.io.frmDriverCreate", "manager.fiscal.io.frmTruckCreate" })
                {
                    // "$this.Icon" is the key under which the designer stores a form's own icon.
                    Assert.IsType<Icon>(new ResourceManager(form, typeof(Resources).Assembly).GetObject("$this.Icon"));
                }
                var monitor = new ResourceManager("Monitor.frmMonitor", typeof(Resources).Assembly);
                Assert.IsType<Icon>(monitor.GetObject("notifyScan.Icon"));
                Assert.IsType<Bitmap>(monitor.GetObject("btNFeManifest.Image"));
            });
        }
    }
}
