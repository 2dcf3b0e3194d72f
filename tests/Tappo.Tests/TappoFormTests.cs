using System.Drawing;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tappo.Tests
{
	public class TappoFormTests
	{
		static object Field(Form form, string name)
		{
			return typeof(TappoForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		[Fact]
		public void StartShowsSongsAndDrawsTempo()
		{
			using (TappoForm form = new TappoForm())
			using (Bitmap shot = new Bitmap(form.Width, form.Height))
			{
				form.Show();
				Assert.Equal("Blue Train", ((Label)Field(form, "lbSongTitle")).Text);
				Assert.Equal("Take Five", ((Label)Field(form, "lbNextSong")).Text);
				Assert.Equal("120", Field(form, "tempoText"));
				Assert.True(((Timer)Field(form, "bpmTimer")).Enabled);

				// Paint draws the tempo in the text color over the tempo area
				form.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
				Rectangle area = (Rectangle)Field(form, "tempoRect");
				int textPixels = 0;
				for (int x = area.Left; x < area.Right; x++)
				{
					for (int y = area.Top; y < area.Bottom; y++)
					{
						if (shot.GetPixel(x, y).ToArgb() == Color.Black.ToArgb())
						{
							++textPixels;
						}
					}
				}
				Assert.True(textPixels > 100);
			}
		}
	}
}
