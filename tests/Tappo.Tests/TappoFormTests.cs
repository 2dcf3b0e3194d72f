/*
 * Exercises TappoForm through its public buttons and protected Form event methods, checking
 * results by reading private fields through reflection. Each test opens a shown form, drives it
 * with simulated clicks and taps, and asserts the song labels, tempo text, beat timer and drawn
 * pixels. The tests depend on a fixed song list that starts at Blue Train at tempo 120.
 */
using System;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using Xunit;

namespace Tappo.Tests
{
	public class TappoFormTests
	{
		/// <summary>
		/// GetField returns null for a misspelled or renamed field, so a wrong name makes the test
		/// fail with a NullReferenceException rather than an assertion.
		/// </summary>
		static object Field(Form form, string name)
		{
			return typeof(TappoForm).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		static string ControlText(Form form, string name)
		{
			return ((Control)Field(form, name)).Text;
		}

		/// <summary>
		/// Single throws unless exactly one button has this text, so the text must be unique at the
		/// moment of the click; btStart changes its text between Start and Stop.
		/// </summary>
		static void Click(Form form, string buttonText)
		{
			form.Controls.OfType<Button>().Single(b => b.Text == buttonText).PerformClick();
		}

		/// <summary>
		/// Calls Form's protected OnClick or OnDoubleClick directly, so a tap is simulated without
		/// real mouse input.
		/// </summary>
		static void Tap(Form form, string onEvent = "OnClick")
		{
			typeof(Form).GetMethod(onEvent, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { EventArgs.Empty });
		}

		/// <summary>
		/// Showing the form creates its window and raises Load before any assertion runs.
		/// </summary>
		static TappoForm ShownForm()
		{
			TappoForm form = new TappoForm();
			form.Show();
			return form;
		}

		[Fact]
		public void StartShowsSongsAndDrawsTempo()
		{
			using (TappoForm form = ShownForm())
			using (Bitmap shot = new Bitmap(form.Width, form.Height))
			{
				Assert.Equal("Blue Train", ControlText(form, "lbSongTitle"));
				Assert.Equal("Take Five", ControlText(form, "lbNextSong"));
				Assert.Equal("120", Field(form, "tempoText"));
				Assert.True(((Timer)Field(form, "bpmTimer")).Enabled);

				// Paint draws the tempo in the text color over the tempo area
				form.DrawToBitmap(shot, new Rectangle(Point.Empty, shot.Size));
				Rectangle area = (Rectangle)Field(form, "tempoRect");
				int textPixels = 0;
				// Counts pixels in tempoRect that exactly match black; more than 100 means digits
				// were drawn there, not just background.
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

		[Fact]
		public void UpDownStepsByOneAndStopsAtZero()
		{
			using (TappoForm form = ShownForm())
			{
				Click(form, "Up");
				Assert.Equal("121", Field(form, "tempoText"));
				Click(form, "Down");
				Click(form, "Down");
				Assert.Equal("119", Field(form, "tempoText"));

				Tap(form);	// first tap restarts: tempo 0
				Click(form, "Up");
				Assert.True(((Timer)Field(form, "bpmTimer")).Enabled);
				Click(form, "Down");
				// The tempo goes from 1 to 0 and stays at 0 on the second Down, which also stops
				// the timer and clears the flash.
				Click(form, "Down");
				Assert.Equal("0", Field(form, "tempoText"));
				Assert.False(((Timer)Field(form, "bpmTimer")).Enabled);
				Assert.False((bool)Field(form, "flashOn"));
			}
		}

		[Fact]
		public void StartStopTogglesTheBeat()
		{
			using (TappoForm form = ShownForm())
			{
				Timer beat = (Timer)Field(form, "bpmTimer");
				// 500 ms is one beat at the starting tempo: 60000 / 120 = 500.
				Assert.Equal(500, beat.Interval);
				Click(form, "Stop");
				Assert.False(beat.Enabled);
				Click(form, "Start");
				Assert.True(beat.Enabled);
				Assert.Equal("Stop", ControlText(form, "btStart"));

				Tap(form);
				// After the tap the tempo is 0, so Start leaves the timer off and the label stays
				// Start.
				Click(form, "Start");
				Assert.False(beat.Enabled);
				Assert.Equal("Start", ControlText(form, "btStart"));
			}
		}

		[Fact]
		public void TapsSetTempoFromTheirAverage()
		{
			using (TappoForm form = ShownForm())
			{
				Tap(form);
				Assert.Equal("0", Field(form, "tempoText"));
				for (int i = 0; i < 4; i++)
				{
					// the window makes every second quick click a DoubleClick
					System.Threading.Thread.Sleep(300);
					Tap(form, i % 2 == 0 ? "OnDoubleClick" : "OnClick");
				}
				int tempo = int.Parse((string)Field(form, "tempoText"));
				// Taps 300 ms apart give 60000 / 300 = 200; sleep overshoot slows this, so the
				// check accepts 170 to 201.
				Assert.InRange(tempo, 170, 201);

				// a smaller buffer wraps
				form.SetMaxTapCount(2);
				Tap(form);
				Assert.Equal("0", Field(form, "tempoText"));
				for (int i = 0; i < 4; i++)
				{
					System.Threading.Thread.Sleep(300);
					Tap(form);
				}
				tempo = int.Parse((string)Field(form, "tempoText"));
				Assert.InRange(tempo, 170, 201);
			}
		}

		[Fact]
		public void NextPrevMoveThroughSongsAndHoldAtTheEnds()
		{
			using (TappoForm form = ShownForm())
			{
				// Prev on the first song has no effect.
				Click(form, "Prev");
				Assert.Equal("Blue Train", ControlText(form, "lbSongTitle"));

				Click(form, "Next");
				Assert.Equal("Take Five", ControlText(form, "lbSongTitle"));
				Assert.Equal("So What", ControlText(form, "lbNextSong"));
				Assert.Equal("172", Field(form, "tempoText"));

				// Three more Nexts reach the last song, whose next label is empty.
				Click(form, "Next");
				Click(form, "Next");
				Click(form, "Next");
				Assert.Equal("Round Midnight", ControlText(form, "lbSongTitle"));
				Assert.Equal("", ControlText(form, "lbNextSong"));
				Assert.Equal("60", Field(form, "tempoText"));
			}
		}
	}
}
