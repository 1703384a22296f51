// Stand-in for the Parse SDK: the game's backend server is not rebuilt; objects are kept in a plain
// in-process store (per class name) and queries run over that store. The store keeps what was saved, apart from
// the objects the game holds and edits; what it hands out are copies. The work of a call is done at once; its
// task completes on the next frame, as the SDK's tasks complete on their own threads, never within the call.
// Of the cloud code, the functions the game calls answer from the store; Facebook sign-in is not there: it
// answers a faulted task.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using PluginStandIns;

namespace Parse
{
	public class ParseObject
	{
		// the store: class name -> what was saved of each object, in the order they were first saved
		internal static readonly Dictionary<string, List<ParseObject>> store_ = new Dictionary<string, List<ParseObject>>();
		static int next_id_;

		readonly Dictionary<string, object> data_ = new Dictionary<string, object>();

		public ParseObject(string className)
		{
			ClassName = className;
		}

		public string ClassName { get; private set; }
		public string ObjectId { get; private set; }
		public DateTime? CreatedAt { get; private set; }
		public DateTime? UpdatedAt { get; private set; }

		public object this[string key]
		{
			get { return data_[key]; }
			set { data_[key] = value; }
		}

		public void Add(string key, object value)
		{
			data_.Add(key, value);
		}

		public bool ContainsKey(string key)
		{
			return data_.ContainsKey(key);
		}

		public T Get<T>(string key)
		{
			return ConvertValue<T>(data_[key]);
		}

		public bool TryGetValue<T>(string key, out T result)
		{
			result = default(T);
			object value;
			if (!data_.TryGetValue(key, out value))
				return false;
			try
			{
				result = ConvertValue<T>(value);
				return true;
			}
			catch (InvalidCastException)
			{
				return false;
			}
			catch (FormatException)
			{
				return false;
			}
		}

		// Numbers come back in whatever numeric type the caller asks for, as from the server.
		static T ConvertValue<T>(object value)
		{
			if (value is T)
				return (T)value;
			if (value == null)
				return default(T);
			Type target = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			if (value is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
				return (T)Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
			throw new InvalidCastException("Cannot cast " + value.GetType() + " to " + typeof(T));
		}

		public static ParseQuery<ParseObject> GetQuery(string className)
		{
			return new ParseQuery<ParseObject>(className);
		}

		// The saved object with that id if the store has it (as if fetched), else an empty one.
		public static ParseObject CreateWithoutData(string className, string objectId)
		{
			ParseObject saved = Find(className, objectId);
			if (saved != null)
				return saved.Copy();
			ParseObject obj = Create(className);
			obj.ObjectId = objectId;
			return obj;
		}

		static ParseObject Create(string className)
		{
			return className == ParseUser.UserClassName ? new ParseUser() : new ParseObject(className);
		}

		// A copy of what was saved, as the client gets it; the objects it points to are copies too.
		internal ParseObject Copy()
		{
			return copy(new Dictionary<ParseObject, ParseObject>());
		}

		ParseObject copy(Dictionary<ParseObject, ParseObject> copies)
		{
			ParseObject obj;
			if (copies.TryGetValue(this, out obj))
				return obj;
			copies[this] = obj = Create(ClassName);
			obj.ObjectId = ObjectId;
			obj.CreatedAt = CreatedAt;
			obj.UpdatedAt = UpdatedAt;
			foreach (KeyValuePair<string, object> pair in data_)
			{
				ParseObject pointer = pair.Value as ParseObject;
				obj.data_[pair.Key] = pointer != null ? pointer.copy(copies) : pair.Value;
			}
			if (obj is ParseUser)
				((ParseUser)obj).password_ = ((ParseUser)this).password_;
			return obj;
		}

		public Task<ParseObject> FetchIfNeededAsync()
		{
			return Answer.Later(fetchNow());
		}

		Task<ParseObject> fetchNow()
		{
			if (ObjectId == null)
				return Task.FromException<ParseObject>(new InvalidOperationException("Cannot fetch an object that has not been saved."));
			ParseObject saved = Find(ClassName, ObjectId);
			if (saved == null)
				return Task.FromException<ParseObject>(new InvalidOperationException("Object not found: " + ClassName + " " + ObjectId));
			foreach (KeyValuePair<string, object> pair in saved.Copy().data_)
				if (!data_.ContainsKey(pair.Key))
					data_[pair.Key] = pair.Value;
			return Task.FromResult(this);
		}

		public Task SaveAsync()
		{
			return Answer.Later(saveNow());
		}

		internal Task saveNow()
		{
			try
			{
				Save(this, new HashSet<ParseObject>());
				return Task.CompletedTask;
			}
			catch (Exception ex)
			{
				return Task.FromException(ex);
			}
		}

		public static Task SaveAllAsync<T>(IEnumerable<T> objects) where T : ParseObject
		{
			return Answer.Later(saveAllNow(objects));
		}

		static Task saveAllNow<T>(IEnumerable<T> objects) where T : ParseObject
		{
			try
			{
				var saving = new HashSet<ParseObject>();
				foreach (T obj in objects.ToList())
					if (obj != null)
						Save(obj, saving);
				return Task.CompletedTask;
			}
			catch (Exception ex)
			{
				return Task.FromException(ex);
			}
		}

		// Saves the object and, first, the unsaved objects it points to (as the SDK does).
		static void Save(ParseObject obj, HashSet<ParseObject> saving)
		{
			if (!saving.Add(obj))
				return;
			foreach (object value in obj.data_.Values.ToList())
			{
				ParseObject child = value as ParseObject;
				if (child != null && child.ObjectId == null)
					Save(child, saving);
			}

			DateTime now = DateTime.UtcNow;
			ParseObject saved;
			if (obj.ObjectId == null)
			{
				obj.ObjectId = (++next_id_).ToString("D10");
				obj.CreatedAt = now;
				saved = Create(obj.ClassName);
				saved.ObjectId = obj.ObjectId;
				saved.CreatedAt = now;
				List<ParseObject> list;
				if (!store_.TryGetValue(obj.ClassName, out list))
					store_[obj.ClassName] = list = new List<ParseObject>();
				list.Add(saved);
			}
			else
			{
				saved = Find(obj.ClassName, obj.ObjectId);
				if (saved == null)
					throw new InvalidOperationException("Object not found for update: " + obj.ClassName + " " + obj.ObjectId);
				obj.CreatedAt = saved.CreatedAt;
			}
			// the store keeps the fields as they are now; a pointer to what it has saved of that object
			foreach (KeyValuePair<string, object> pair in obj.data_)
			{
				ParseObject pointer = pair.Value as ParseObject;
				saved.data_[pair.Key] = pointer != null ? Find(pointer.ClassName, pointer.ObjectId) ?? pointer : pair.Value;
			}
			ParseUser user = obj as ParseUser;
			if (user != null && user.password_ != null)
				((ParseUser)saved).password_ = user.password_;
			saved.UpdatedAt = now;
			obj.UpdatedAt = now;
		}

		internal static ParseObject Find(string className, string objectId)
		{
			List<ParseObject> list;
			if (objectId == null || !store_.TryGetValue(className, out list))
				return null;
			return list.FirstOrDefault(o => o.ObjectId == objectId);
		}

		// The stand-in's own, for tests only: empties the store and logs the user out.
		public static void ResetStoreForTest()
		{
			store_.Clear();
			next_id_ = 0;
			ParseUser.current_user_ = null;
		}
	}

	public class ParseUser : ParseObject
	{
		internal const string UserClassName = "_User";
		internal static ParseUser current_user_;
		internal string password_;

		public ParseUser() : base(UserClassName)
		{
		}

		public static ParseUser CurrentUser { get { return current_user_; } }

		public static ParseQuery<ParseUser> Query { get { return new ParseQuery<ParseUser>(UserClassName); } }

		public string Username
		{
			get { string name; return TryGetValue("username", out name) ? name : null; }
			set { this["username"] = value; }
		}

		public string Password { set { password_ = value; } }

		public Task SignUpAsync()
		{
			return Answer.Later(signUpNow());
		}

		Task signUpNow()
		{
			if (string.IsNullOrEmpty(Username) || string.IsNullOrEmpty(password_))
				return Task.FromException(new InvalidOperationException("Cannot sign up a user without a username and a password."));
			if (findUser(Username) != null)
				return Task.FromException(new InvalidOperationException("Username " + Username + " already taken."));
			Task save = saveNow();
			if (!save.IsFaulted)
				current_user_ = this;
			return save;
		}

		public static Task<ParseUser> LogInAsync(string username, string password)
		{
			return Answer.Later(logInNow(username, password));
		}

		static Task<ParseUser> logInNow(string username, string password)
		{
			ParseUser user = findUser(username);
			if (user == null || user.password_ != password)
				return Task.FromException<ParseUser>(new InvalidOperationException("Invalid login credentials."));
			current_user_ = (ParseUser)user.Copy();
			return Task.FromResult(current_user_);
		}

		public static void LogOut()
		{
			current_user_ = null;
		}

		internal static ParseUser findUser(string username)
		{
			List<ParseObject> list;
			if (!store_.TryGetValue(UserClassName, out list))
				return null;
			return list.OfType<ParseUser>().FirstOrDefault(u => u.Username == username);
		}
	}

	// Immutable, as the SDK's: every call answers a new query.
	public class ParseQuery<T> where T : ParseObject
	{
		const int DefaultLimit = 100;

		readonly string class_name_;
		readonly List<Func<ParseObject, bool>> filters_ = new List<Func<ParseObject, bool>>();
		readonly List<KeyValuePair<string, bool>> order_ = new List<KeyValuePair<string, bool>>();
		int skip_;
		int limit_ = DefaultLimit;

		internal ParseQuery(string className)
		{
			class_name_ = className;
		}

		ParseQuery<T> copy()
		{
			var query = new ParseQuery<T>(class_name_);
			query.filters_.AddRange(filters_);
			query.order_.AddRange(order_);
			query.skip_ = skip_;
			query.limit_ = limit_;
			return query;
		}

		ParseQuery<T> where(Func<ParseObject, bool> filter)
		{
			ParseQuery<T> query = copy();
			query.filters_.Add(filter);
			return query;
		}

		public ParseQuery<T> WhereEqualTo(string key, object value)
		{
			return where(o => o.ContainsKey(key) && Same(o[key], value));
		}

		public ParseQuery<T> WhereContainedIn<TIn>(string key, IEnumerable<TIn> values)
		{
			List<TIn> list = values.ToList();
			return where(o => o.ContainsKey(key) && list.Any(v => Same(o[key], v)));
		}

		public ParseQuery<T> WhereExists(string key)
		{
			return where(o => o.ContainsKey(key));
		}

		public ParseQuery<T> WhereLessThanOrEqualTo(string key, object value)
		{
			return where(o => o.ContainsKey(key) && o[key] != null && Compare(o[key], value) <= 0);
		}

		public ParseQuery<T> WhereGreaterThanOrEqualTo(string key, object value)
		{
			return where(o => o.ContainsKey(key) && o[key] != null && Compare(o[key], value) >= 0);
		}

		// The store holds whole objects, so pointers are always there.
		public ParseQuery<T> Include(string key)
		{
			return copy();
		}

		public ParseQuery<T> OrderBy(string key)
		{
			ParseQuery<T> query = copy();
			query.order_.Clear();
			query.order_.Add(new KeyValuePair<string, bool>(key, false));
			return query;
		}

		public ParseQuery<T> OrderByDescending(string key)
		{
			ParseQuery<T> query = copy();
			query.order_.Clear();
			query.order_.Add(new KeyValuePair<string, bool>(key, true));
			return query;
		}

		public ParseQuery<T> Skip(int count)
		{
			ParseQuery<T> query = copy();
			query.skip_ = count;
			return query;
		}

		public ParseQuery<T> Limit(int count)
		{
			ParseQuery<T> query = copy();
			query.limit_ = count;
			return query;
		}

		List<T> matches()
		{
			List<ParseObject> list;
			if (!ParseObject.store_.TryGetValue(class_name_, out list))
				return new List<T>();
			List<T> found = list.Where(o => filters_.All(f => f(o))).Select(o => o.Copy()).OfType<T>().ToList();
			if (order_.Count > 0)
			{
				// stable sort; objects without the key come first, as on the server
				string key = order_[0].Key;
				int sign = order_[0].Value ? -1 : 1;
				found = found.Select((o, i) => new KeyValuePair<T, int>(o, i)).ToList()
					.OrderBy(p => p, Comparer<KeyValuePair<T, int>>.Create((a, b) =>
					{
						int c = sign * Compare(a.Key.ContainsKey(key) ? a.Key[key] : null, b.Key.ContainsKey(key) ? b.Key[key] : null);
						return c != 0 ? c : a.Value.CompareTo(b.Value);
					}))
					.Select(p => p.Key).ToList();
			}
			return found;
		}

		public Task<IEnumerable<T>> FindAsync()
		{
			IEnumerable<T> page = matches().Skip(skip_).Take(limit_).ToList();
			return Answer.Later(Task.FromResult(page));
		}

		public Task<int> CountAsync()
		{
			return Answer.Later(Task.FromResult(matches().Count));
		}

		public Task<T> GetAsync(string objectId)
		{
			ParseObject saved = ParseObject.Find(class_name_, objectId);
			if (!(saved is T))
				return Answer.Later(Task.FromException<T>(new InvalidOperationException("Object not found: " + class_name_ + " " + objectId)));
			return Answer.Later(Task.FromResult((T)saved.Copy()));
		}

		static bool IsNumber(object value)
		{
			return value is sbyte || value is byte || value is short || value is ushort || value is int || value is uint
				|| value is long || value is ulong || value is float || value is double || value is decimal;
		}

		static bool Same(object a, object b)
		{
			ParseObject pa = a as ParseObject, pb = b as ParseObject;
			if (pa != null && pb != null)
				return pa == pb || (pa.ObjectId != null && pa.ObjectId == pb.ObjectId && pa.ClassName == pb.ClassName);
			if (IsNumber(a) && IsNumber(b))
				return Convert.ToDouble(a) == Convert.ToDouble(b);
			return Equals(a, b);
		}

		// null (or a missing key) is the lowest
		static int Compare(object a, object b)
		{
			if (a == null || b == null)
				return (a == null ? 0 : 1) - (b == null ? 0 : 1);
			if (IsNumber(a) && IsNumber(b))
				return Convert.ToDouble(a).CompareTo(Convert.ToDouble(b));
			if (a is string || b is string)
				return string.CompareOrdinal(a.ToString(), b.ToString());
			if (a.GetType() == b.GetType() && a is IComparable)
				return ((IComparable)a).CompareTo(b);
			return string.CompareOrdinal(a.ToString(), b.ToString());
		}
	}

	// The game's cloud functions, as its server code answers them: "success", or the error's "code" and "message".
	public static class ParseCloud
	{
		public static Task<T> CallFunctionAsync<T>(string name, IDictionary<string, object> parameters)
		{
			IDictionary<string, object> result;
			switch (name)
			{
				case "signUpUser": result = signUpUser((string)parameters["username"]); break;
				case "saveUser": result = saveUser(parameters); break;
				case "sendMessageToPlayer": result = sendMessageToPlayer(parameters); break;
				default: return Answer.Later(Task.FromException<T>(new InvalidOperationException("No cloud function " + name)));
			}
			return Answer.Later(Task.FromResult((T)(object)result));
		}

		// the user with the password that the game logs in with; a taken name is refused with code 202
		static IDictionary<string, object> signUpUser(string username)
		{
			if (ParseUser.findUser(username) != null)
				return error(202, "Username " + username + " already taken.");
			new ParseUser { Username = username, Password = "NoPassSet" }.saveNow();
			return success();
		}

		// the fields on the logged-in user
		static IDictionary<string, object> saveUser(IDictionary<string, object> fields)
		{
			ParseObject user = ParseUser.CurrentUser == null ? null : ParseObject.Find(ParseUser.UserClassName, ParseUser.CurrentUser.ObjectId);
			if (user == null)
				return error(209, "No user logged in.");
			foreach (KeyValuePair<string, object> pair in fields)
				user[pair.Key] = pair.Value;
			return success();
		}

		// kept as the push to the target player that the server sends
		static IDictionary<string, object> sendMessageToPlayer(IDictionary<string, object> message)
		{
			ParseObject push = new ParseObject("_Push");
			foreach (KeyValuePair<string, object> pair in message)
				push[pair.Key] = pair.Value;
			push.saveNow();
			return success();
		}

		static IDictionary<string, object> success()
		{
			return new Dictionary<string, object> { { "success", true } };
		}

		static IDictionary<string, object> error(long code, string message)
		{
			return new Dictionary<string, object> { { "code", code }, { "message", message } };
		}
	}

	public static class ParseFacebookUtils
	{
		public static Task<ParseUser> LogInAsync(string userId, string accessToken, DateTime expiration)
		{
			return Answer.Later(Task.FromException<ParseUser>(new InvalidOperationException("No Facebook here.")));
		}
	}

	// A task that completes on the next frame as the finished one did.
	static class Answer
	{
		public static Task<T> Later<T>(Task<T> done)
		{
			var later = new TaskCompletionSource<T>();
			PluginCallbacks.Post(() =>
			{
				if (done.IsFaulted)
					later.SetException(done.Exception.InnerExceptions);
				else
					later.SetResult(done.Result);
			});
			return later.Task;
		}

		public static Task Later(Task done)
		{
			var later = new TaskCompletionSource<bool>();
			PluginCallbacks.Post(() =>
			{
				if (done.IsFaulted)
					later.SetException(done.Exception.InnerExceptions);
				else
					later.SetResult(true);
			});
			return later.Task;
		}
	}
}
