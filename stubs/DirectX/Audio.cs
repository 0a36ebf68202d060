// Stand-in for managed DirectX's Audio class (no sound device here): plays nothing, ends after a short time.
using System;
using System.IO;
using System.Windows.Forms;

namespace Microsoft.DirectX.AudioVideoPlayback
{
	public class Audio : IDisposable
	{
		private Timer timer = new Timer();

		public event EventHandler Ending;

		public Audio(string fileName, bool autoRun)
		{
			if (!File.Exists(fileName))
				throw new FileNotFoundException("File not found", fileName);
			timer.Interval = 500;
			timer.Tick += new EventHandler(timer_Tick);
		}

		public bool Playing
		{
			get { return timer.Enabled; }
		}

		public void Play()
		{
			timer.Stop();
			timer.Start();
		}

		public void Stop()
		{
			timer.Stop();
		}

		public void Dispose()
		{
			timer.Dispose();
		}

		private void timer_Tick(object sender, EventArgs e)
		{
			timer.Stop();
			if (Ending != null)
				Ending(this, EventArgs.Empty);
		}
	}
}
