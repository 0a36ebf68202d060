/*
 * Starts the program by running frmMain's message loop on an STA thread.
 */
using System;
using System.Windows.Forms;

namespace Koran
{
	static class Program
	{
		[STAThread]
		static void Main()
		{
			Application.Run(new frmMain());
		}
	}
}
