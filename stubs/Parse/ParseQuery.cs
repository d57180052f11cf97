// Stand-in for the Parse SDK (the game's server): a query over one class of the in-memory server.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Parse
{
	public class ParseQuery<T> where T : ParseObject
	{
		readonly List<ParseServer.Constraint> constraints_ = new List<ParseServer.Constraint>();
		string order_;

		public ParseQuery(string className)
		{
			ClassName = className;
		}

		public string ClassName { get; private set; }

		// A query is not changed: each Where and OrderBy gives a new one, as in the SDK (OrderBy replaces the order).
		ParseQuery<T> With(ParseServer.Constraint constraint, string order)
		{
			var query = new ParseQuery<T>(ClassName);
			query.constraints_.AddRange(constraints_);
			query.order_ = order ?? order_;
			if(constraint != null)
			{
				query.constraints_.Add(constraint);
			}
			return query;
		}

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			return With(new ParseServer.Constraint { key = key, values = new List<object> { ParseServer.Encode(value) } }, null);
		}

		public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
		{
			return With(new ParseServer.Constraint { key = key, values = values.Select(v => ParseServer.Encode(v)).ToList() }, null);
		}

		public ParseQuery<T> OrderBy(string key)
		{
			return With(null, key);
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			return ParseServer.Find<T>(ClassName, constraints_, order_);
		}
	}
}
