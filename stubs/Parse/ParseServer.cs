// Stand-in for the Parse SDK (the game's server): the in-memory server itself (a stand-in type, not in the SDK; tests reset it).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	public static class ParseServer
	{
		internal class Constraint
		{
			public string key;
			public List<object> values;		// WhereEqualTo: one value; WhereContainedIn: any of them
		}

		class Record
		{
			public string class_name;
			public string object_id;
			public Dictionary<string, object> fields = new Dictionary<string, object>();
			public ParseACL acl;
			public DateTime created_at;
			public DateTime updated_at;
		}

		const int QUERY_LIMIT = 100;		// the server's answer size when a query names no limit
		const string USER_CLASS = "_User";
		const string ID_CHARS = "ABCDEFGHIJKLMNOPQRSTUVWXYZabcdefghijklmnopqrstuvwxyz0123456789";

		static readonly object lock_ = new object();
		static readonly List<Record> records_ = new List<Record>();
		static readonly HashSet<string> sessions_ = new HashSet<string>();
		static readonly System.Random random_ = new System.Random();
		static DateTime last_time_ = DateTime.MinValue;
		static string files_folder_;

		// Where saved files are kept; a file's URL is a file:// URL into it.
		public static string FilesFolder
		{
			get
			{
				lock(lock_)
				{
					if(files_folder_ == null)
					{
						files_folder_ = Path.Combine(Path.GetTempPath(), "parse-files-" + Environment.ProcessId);
					}
					return files_folder_;
				}
			}
			set
			{
				lock(lock_)
				{
					files_folder_ = value;
				}
			}
		}

		// Empties the server (objects, users, sessions, files, cloud functions) and signs the user out.
		public static void Reset()
		{
			lock(lock_)
			{
				records_.Clear();
				sessions_.Clear();
				last_time_ = DateTime.MinValue;
			}
			ParseUser.CurrentUser = null;
			ParseCloud.Clear();
			if(Directory.Exists(FilesFolder))
			{
				Directory.Delete(FilesFolder, true);
			}
		}

		// Ends every session, as the server does when sessions are revoked: the signed-in user's
		// next call fails with InvalidSessionToken.
		public static void RevokeSessions()
		{
			lock(lock_)
			{
				sessions_.Clear();
			}
		}

		// ---- calls from the SDK objects ---------------------------------------------

		// A call with an ended session fails as on the server; user_id is the signed-in user's id.
		internal static ParseException CheckSession(out string user_id)
		{
			user_id = null;
			var user = ParseUser.CurrentUser;
			if(user == null)
			{
				return null;
			}
			lock(lock_)
			{
				if(!sessions_.Contains(user.SessionToken))
				{
					return new ParseException(ParseException.ErrorCode.InvalidSessionToken, "invalid session token");
				}
			}
			user_id = user.ObjectId;
			return null;
		}

		internal static Task Save(ParseObject obj)
		{
			Dictionary<string, object> fields;
			try
			{
				fields = obj.Snapshot().ToDictionary(p => p.Key, p => Encode(p.Value));
			}
			catch(ArgumentException e)
			{
				return Task.FromException(new ParseException(ParseException.ErrorCode.OtherCause, e.Message, e));
			}
			if(fields.Values.Any(v => v is ParseFile && ((ParseFile)v).Url == null))
			{
				return Task.FromException(new ParseException(ParseException.ErrorCode.OtherCause, "Unable to encode an unsaved ParseFile."));
			}
			string user_id;
			var error = CheckSession(out user_id);
			if(error != null)
			{
				return Task.FromException(error);
			}
			lock(lock_)
			{
				Record record;
				if(obj.ObjectId == null)
				{
					record = new Record { class_name = obj.ClassName, object_id = NewObjectId(), created_at = Now() };
					record.updated_at = record.created_at;
					records_.Add(record);
				}
				else
				{
					record = FindRecord(obj.ClassName, obj.ObjectId);
					if(record == null || (record.acl != null && !record.acl.CanWrite(user_id)))
					{
						return Task.FromException(new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found."));
					}
					record.updated_at = Now();
				}
				// Every field the object holds is written, not only the changed ones as the SDK
				// sends, so a field that another copy changed on the server is overwritten by this
				// copy's older value; fields the object lacks stay on the record.
				foreach(var pair in fields)
				{
					record.fields[pair.Key] = pair.Value;
				}
				if(obj.ACL != null)
				{
					record.acl = obj.ACL.Copy();
				}
				obj.ObjectId = record.object_id;
				obj.CreatedAt = record.created_at;
				obj.UpdatedAt = record.updated_at;
			}
			return Task.CompletedTask;
		}

		internal static Task Delete(ParseObject obj)
		{
			if(obj.ObjectId == null)
			{
				return Task.CompletedTask;
			}
			string user_id;
			var error = CheckSession(out user_id);
			if(error != null)
			{
				return Task.FromException(error);
			}
			lock(lock_)
			{
				var record = FindRecord(obj.ClassName, obj.ObjectId);
				if(record == null || (record.acl != null && !record.acl.CanWrite(user_id)))
				{
					return Task.FromException(new ParseException(ParseException.ErrorCode.ObjectNotFound, "Object not found."));
				}
				records_.Remove(record);
			}
			return Task.CompletedTask;
		}

		internal static Task<IEnumerable<T>> Find<T>(string class_name, List<Constraint> constraints, string order) where T : ParseObject
		{
			string user_id;
			var error = CheckSession(out user_id);
			if(error != null)
			{
				return Task.FromException<IEnumerable<T>>(error);
			}
			lock(lock_)
			{
				IEnumerable<Record> found = records_.Where(r => r.class_name == class_name
					&& (r.acl == null || r.acl.CanRead(user_id))
					&& constraints.All(c => Matches(r, c))).ToList();
				if(order != null)
				{
					// Missing values sort first, as on the server; the sort keeps the stored order of equals.
					found = found.OrderBy(r => { object v; return TryField(r, order, out v) ? v : null; }, Comparer<object>.Create(Compare));
				}
				var list = new List<T>();
				foreach(var record in found.Take(QUERY_LIMIT))
				{
					list.Add((T)ToObject(record));
				}
				return Task.FromResult<IEnumerable<T>>(list);
			}
		}

		internal static Uri SaveFile(string name, byte[] data, out string saved_name)
		{
			saved_name = "tfss-" + Guid.NewGuid().ToString("D") + "-" + name;
			var folder = FilesFolder;
			Directory.CreateDirectory(folder);
			var path = Path.Combine(folder, saved_name);
			File.WriteAllBytes(path, data ?? new byte[0]);
			return new Uri(path);
		}

		internal static ParseUser LogInFacebook(string facebook_id, string access_token, DateTime expiration)
		{
			lock(lock_)
			{
				var record = records_.FirstOrDefault(r => r.class_name == USER_CLASS && FacebookId(r) == facebook_id);
				if(record == null)
				{
					record = new Record { class_name = USER_CLASS, object_id = NewObjectId(), created_at = Now() };
					record.updated_at = record.created_at;
					record.fields["username"] = NewObjectId() + NewObjectId();
					records_.Add(record);
				}
				// The access token is stored but never checked, so any token is accepted, unlike
				// Parse Server, which validates Facebook auth data with Facebook before it signs
				// the user in.
				var facebook = new Dictionary<string, object>();
				facebook["id"] = facebook_id;
				facebook["access_token"] = access_token;
				facebook["expiration_date"] = Encode(expiration);
				record.fields["authData"] = new Dictionary<string, object> { { "facebook", facebook } };
				var user = (ParseUser)ToObject(record);
				user.SessionToken = "r:" + Guid.NewGuid().ToString("N");
				sessions_.Add(user.SessionToken);
				return user;
			}
		}

		internal static void EndSession(string session_token)
		{
			lock(lock_)
			{
				sessions_.Remove(session_token);
			}
		}

		// ---- records ----------------------------------------------------------------

		static Record FindRecord(string class_name, string object_id)
		{
			return records_.FirstOrDefault(r => r.class_name == class_name && r.object_id == object_id);
		}

		static string FacebookId(Record r)
		{
			object auth;
			if(!r.fields.TryGetValue("authData", out auth))
			{
				return null;
			}
			object facebook;
			if(!((Dictionary<string, object>)auth).TryGetValue("facebook", out facebook))
			{
				return null;
			}
			return ((Dictionary<string, object>)facebook)["id"] as string;
		}

		static ParseObject ToObject(Record r)
		{
			var obj = r.class_name == USER_CLASS ? new ParseUser() : new ParseObject(r.class_name);
			obj.SetFields(r.fields.ToDictionary(p => p.Key, p => Encode(p.Value)));
			obj.ObjectId = r.object_id;
			obj.CreatedAt = r.created_at;
			obj.UpdatedAt = r.updated_at;
			obj.ACL = r.acl == null ? null : r.acl.Copy();
			return obj;
		}

		static string NewObjectId()
		{
			lock(random_)
			{
				var chars = new char[10];
				for(int i = 0; i < chars.Length; ++i)
				{
					chars[i] = ID_CHARS[random_.Next(ID_CHARS.Length)];
				}
				return new string(chars);
			}
		}

		// The server's clock, in milliseconds; each stamp is later than the one before.
		static DateTime Now()
		{
			var now = DateTime.UtcNow;
			now = new DateTime(now.Ticks - now.Ticks % TimeSpan.TicksPerMillisecond, DateTimeKind.Utc);
			if(now <= last_time_)
			{
				now = last_time_.AddMilliseconds(1);
			}
			last_time_ = now;
			return now;
		}

		static bool TryField(Record r, string key, out object value)
		{
			switch(key)
			{
			case "objectId":
				value = r.object_id;
				return true;
			case "createdAt":
				value = r.created_at;
				return true;
			case "updatedAt":
				value = r.updated_at;
				return true;
			}
			return r.fields.TryGetValue(key, out value);
		}

		// A field matches a value when equal, or when it is a list holding the value; null matches a
		// missing field.
		static bool Matches(Record r, Constraint c)
		{
			object value;
			bool has = TryField(r, c.key, out value) && value != null;
			foreach(var wanted in c.values)
			{
				if(!has)
				{
					if(wanted == null)
					{
						return true;
					}
					continue;
				}
				if(Same(value, wanted))
				{
					return true;
				}
				var list = value as List<object>;
				if(list != null && list.Any(e => Same(e, wanted)))
				{
					return true;
				}
			}
			return false;
		}

		static bool Comparable(object v)
		{
			return v is long || v is double || v is string || v is DateTime || v is bool;
		}

		static bool Same(object a, object b)
		{
			if(Comparable(a) && Comparable(b))
			{
				return Compare(a, b) == 0;
			}
			return Equals(a, b);
		}

		static int Compare(object a, object b)
		{
			if(a == null || b == null)
			{
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			}
			if((a is long || a is double) && (b is long || b is double))
			{
				if(a is long && b is long)
				{
					return ((long)a).CompareTo((long)b);
				}
				return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
			}
			if(a is string && b is string)
			{
				return string.CompareOrdinal((string)a, (string)b);
			}
			if(a is DateTime && b is DateTime)
			{
				return ((DateTime)a).CompareTo((DateTime)b);
			}
			if(a is bool && b is bool)
			{
				return ((bool)a).CompareTo((bool)b);
			}
			// Values of two different kinds sort by the names of their .NET types, so a bool
			// ("Boolean") comes before a string ("String"), unlike a MongoDB-backed Parse Server,
			// whose type order puts strings before booleans.
			return string.CompareOrdinal(a.GetType().Name, b.GetType().Name);
		}

		// ---- values -----------------------------------------------------------------

		// What the server keeps of a value (as it would come back through JSON): whole numbers as
		// long, other numbers as double, dates in UTC, lists and maps copied; other types are refused.
		internal static object Encode(object value)
		{
			if(value == null || value is string || value is bool || value is ParseFile || value is ParseObject)
			{
				return value;
			}
			if(value is DateTime)
			{
				var date = (DateTime)value;
				return date.Kind == DateTimeKind.Local ? date.ToUniversalTime() : DateTime.SpecifyKind(date, DateTimeKind.Utc);
			}
			if(value is byte[])
			{
				return ((byte[])value).Clone();
			}
			if(value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint || value is long)
			{
				return Convert.ToInt64(value, CultureInfo.InvariantCulture);
			}
			if(value is ulong || value is float || value is double || value is decimal)
			{
				return Convert.ToDouble(value, CultureInfo.InvariantCulture);
			}
			var dictionary = value as IDictionary;
			if(dictionary != null)
			{
				var copy = new Dictionary<string, object>();
				foreach(DictionaryEntry entry in dictionary)
				{
					copy[entry.Key.ToString()] = Encode(entry.Value);
				}
				return copy;
			}
			var list = value as IEnumerable;
			if(list != null)
			{
				var copy = new List<object>();
				foreach(var item in list)
				{
					copy.Add(Encode(item));
				}
				return copy;
			}
			throw new ArgumentException("Invalid type for value: " + value.GetType());
		}

		// The SDK's conversion for Get<T>: numbers change type, lists and maps are converted item by item.
		internal static object ConvertTo(object value, Type type)
		{
			if(value == null)
			{
				if(!type.IsValueType || Nullable.GetUnderlyingType(type) != null)
				{
					return null;
				}
				throw new InvalidCastException("Cannot convert null to " + type);
			}
			if(type.IsInstanceOfType(value))
			{
				return value;
			}
			var underlying = Nullable.GetUnderlyingType(type);
			if(underlying != null)
			{
				return ConvertTo(value, underlying);
			}
			if((type.IsPrimitive || type == typeof(decimal)) && value is IConvertible)
			{
				return Convert.ChangeType(value, type, CultureInfo.InvariantCulture);
			}
			var items = value as IEnumerable;
			if(type.IsArray && items != null && !(value is string))
			{
				var element = type.GetElementType();
				var source = items.Cast<object>().ToList();
				var array = Array.CreateInstance(element, source.Count);
				for(int i = 0; i < source.Count; ++i)
				{
					array.SetValue(ConvertTo(source[i], element), i);
				}
				return array;
			}
			if(type.IsGenericType)
			{
				var definition = type.GetGenericTypeDefinition();
				var args = type.GetGenericArguments();
				var map = value as IDictionary;
				if(map != null && args.Length == 2 && args[0] == typeof(string)
					&& (definition == typeof(IDictionary<,>) || definition == typeof(Dictionary<,>) || definition == typeof(IReadOnlyDictionary<,>)))
				{
					var result = (IDictionary)Activator.CreateInstance(typeof(Dictionary<,>).MakeGenericType(args));
					foreach(DictionaryEntry entry in map)
					{
						result[entry.Key.ToString()] = ConvertTo(entry.Value, args[1]);
					}
					return result;
				}
				if(items != null && !(value is string) && args.Length == 1
					&& (definition == typeof(IList<>) || definition == typeof(List<>) || definition == typeof(IEnumerable<>)
						|| definition == typeof(ICollection<>) || definition == typeof(IReadOnlyList<>) || definition == typeof(IReadOnlyCollection<>)))
				{
					var result = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(args));
					foreach(var item in items)
					{
						result.Add(ConvertTo(item, args[0]));
					}
					return result;
				}
			}
			throw new InvalidCastException("Unable to cast " + value.GetType() + " to " + type);
		}
	}
}
