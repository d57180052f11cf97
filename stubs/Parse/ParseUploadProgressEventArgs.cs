// Stand-in for the Parse SDK (the game's server): the progress of a file upload.
using System;

namespace Parse
{
	public class ParseUploadProgressEventArgs : EventArgs
	{
		// 0 to 1.
		public double Progress { get; internal set; }
	}
}
