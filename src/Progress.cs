/*
 * Implements Parse upload progress reporting with a Report method that ignores every update.
 */
using UnityEngine;

namespace app
{
	public class Progress : System.IProgress<Parse.ParseUploadProgressEventArgs>
	{
		public void Report(Parse.ParseUploadProgressEventArgs args)
		{

		}
	}
}
