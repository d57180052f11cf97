// Stand-in for the Parse SDK (the game's server): a file kept by the in-memory server (its URL is a local file:// URL).
using System;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseFile
	{
		readonly byte[] data_;

		public ParseFile(string name, byte[] data)
		{
			Name = name;
			data_ = data;
		}

		public string Name { get; private set; }
		public Uri Url { get; private set; }

		public Task SaveAsync(IProgress<ParseUploadProgressEventArgs> progress)
		{
			if(Url == null)
			{
				string user_id;
				var error = ParseServer.CheckSession(out user_id);
				if(error != null)
				{
					return Task.FromException(error);
				}
				string saved_name;
				Url = ParseServer.SaveFile(Name, data_, out saved_name);
				Name = saved_name;
			}
			if(progress != null)
			{
				progress.Report(new ParseUploadProgressEventArgs { Progress = 1.0 });
			}
			return Task.CompletedTask;
		}
	}
}
