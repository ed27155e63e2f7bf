using System.Drawing;
using System.Linq;
using System.Reflection;
using Xunit;

namespace Monitor.Tests
{
    public class ResourceTests
    {
        [Fact]
        public void EveryResourceTheProgramNamesLoads()
        {
            var properties = typeof(Resources).GetProperties(BindingFlags.Static | BindingFlags.NonPublic)
                .Where(p => p.PropertyType == typeof(Bitmap) || p.PropertyType == typeof(Icon) || p.PropertyType == typeof(string))
                .ToList();

            Assert.True(properties.Count > 200);
            Assert.Empty(properties.Where(p => p.GetValue(null) == null).Select(p => p.Name));
            Assert.Equal(new Size(24, 24), Resources.apartment_fill_24x24.Size);
        }

        [Fact]
        public void FormsReadTheirOwnResources()
        {
            using (var step = new frmDatabaseStep03())
            {
                Assert.Equal(32, step.Icon.Width);
            }
        }
    }
}
