// Stand-in for the Parse SDK (the game's server): a server object, saved to and read from the in-memory server.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseObject
	{
		readonly Dictionary<string, object> data_ = new Dictionary<string, object>();

		public ParseObject(string className)
		{
			if(string.IsNullOrEmpty(className))
			{
				throw new ArgumentException("You must specify a Parse class name when creating a new ParseObject.");
			}
			ClassName = className;
		}

		public string ClassName { get; private set; }
		public string ObjectId { get; set; }
		public DateTime? CreatedAt { get; internal set; }
		public DateTime? UpdatedAt { get; internal set; }
		public ParseACL ACL { get; set; }

		public object this[string key]
		{
			get
			{
				lock(data_)
				{
					object value;
					if(!data_.TryGetValue(key, out value))
					{
						throw new KeyNotFoundException("The given key was not present in the dictionary.");
					}
					return value;
				}
			}
			set
			{
				// Only what the server can store (the SDK checks this when the value is set).
				ParseServer.Encode(value);
				lock(data_)
				{
					data_[key] = value;
				}
			}
		}

		public bool ContainsKey(string key)
		{
			lock(data_)
			{
				return data_.ContainsKey(key);
			}
		}

		public T Get<T>(string key)
		{
			return (T)ParseServer.ConvertTo(this[key], typeof(T));
		}

		public bool TryGetValue<T>(string key, out T result)
		{
			result = default(T);
			if(!ContainsKey(key))
			{
				return false;
			}
			try
			{
				result = Get<T>(key);
				return true;
			}
			catch(InvalidCastException)
			{
				return false;
			}
		}

		/// <summary>
		/// In this stub the save goes straight into the in-memory ParseServer and the task is
		/// already finished when returned, unlike the SDK, which sends the object to the Parse
		/// server over the network.
		/// </summary>
		public Task SaveAsync()
		{
			return ParseServer.Save(this);
		}

		public Task DeleteAsync()
		{
			return ParseServer.Delete(this);
		}

		public static ParseQuery<ParseObject> GetQuery(string className)
		{
			return new ParseQuery<ParseObject>(className);
		}

		internal Dictionary<string, object> Snapshot()
		{
			lock(data_)
			{
				return new Dictionary<string, object>(data_);
			}
		}

		internal void SetFields(Dictionary<string, object> fields)
		{
			lock(data_)
			{
				foreach(var pair in fields)
				{
					data_[pair.Key] = pair.Value;
				}
			}
		}
	}
}
