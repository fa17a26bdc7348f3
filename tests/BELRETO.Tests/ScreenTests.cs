using System.Drawing;
using Xunit;

namespace BELRETO.Tests
{
    public class ScreenTests
    {
        [Fact]
        public void StartShowsThemeAndDeviceState()
        {
            using (FormSession s = new FormSession())
            {
                Assert.Equal("BELRETO", s.UI(() => s.Form.Text));
                Assert.Equal(new Size(520, 312), s.UI(() => s.Form.Size));
                Assert.Equal(new Size(520, 312), s.UI(() => s.Form.BackgroundImage.Size));
                Assert.Equal("VER. 12", s.Text("actVersion"));
                Assert.Equal("-30db", s.Text("actPlayVolume"));
                Assert.Equal("-4db", s.Text("actTrickPlayVolume"));
                s.WaitTrace("CMD 5B010200");
                s.WaitTrace("CMD 5B002C018403");
            }
        }

        [Fact]
        public void StartAgain()
        {
            using (FormSession s = new FormSession())
            {
                Assert.Equal("VER. 12", s.Text("actVersion"));
            }
        }
    }
}
