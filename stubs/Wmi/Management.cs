// Stand-in for WMI (System.Management) off Windows, holding only what ProcessInfo.Fill calls. It
// answers "SELECT * FROM Win32_Process WHERE ProcessId = N" from /proc/N, with the properties in
// the forms Win32_Process gives them, and null for what cannot be read, as WMI does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.RegularExpressions;

namespace System.Management
{
	public class ObjectQuery
	{
		public ObjectQuery(string queryString)
		{
			QueryString = queryString;
		}

		public string QueryString { get; private set; }
	}

	public class ManagementObjectSearcher : IDisposable
	{
		private readonly ObjectQuery query;

		public ManagementObjectSearcher(ObjectQuery query)
		{
			this.query = query;
		}

		/// <summary>Nothing is held here: /proc is read and closed in Get.</summary>
		public void Dispose()
		{
		}

		public ManagementObjectCollection Get()
		{
			Match match = Regex.Match(query.QueryString,
				@"^\s*SELECT\s+\*\s+FROM\s+Win32_Process\s+WHERE\s+ProcessId\s*=\s*(-?\d+)\s*$",
				RegexOptions.IgnoreCase);
			if (!match.Success) {
				throw new NotSupportedException("Only Win32_Process by ProcessId is served here: " + query.QueryString);
			}
			List<ManagementObject> found = new List<ManagementObject>();
			ManagementObject process = ManagementObject.FromProc(match.Groups[1].Value);
			if (process != null) {
				found.Add(process);
			}
			return new ManagementObjectCollection(found);
		}
	}

	public class ManagementObjectCollection : IEnumerable, IDisposable
	{
		private readonly List<ManagementObject> objects;

		internal ManagementObjectCollection(List<ManagementObject> objects)
		{
			this.objects = objects;
		}

		public IEnumerator GetEnumerator()
		{
			return objects.GetEnumerator();
		}

		public void Dispose()
		{
		}
	}

	public class ManagementObject : IDisposable
	{
		/// <summary>Linux reports process times in clock ticks of 1/100 s (USER_HZ).</summary>
		private const long ticksPerSecond = 100;

		private readonly Dictionary<string, object> properties = new Dictionary<string, object>();

		public object this[string propertyName]
		{
			get
			{
				object value;
				return properties.TryGetValue(propertyName, out value) ? value : null;
			}
		}

		public void Dispose()
		{
		}

		/// <summary>Reads /proc/pid, or returns null when there is no such process.</summary>
		internal static ManagementObject FromProc(string pid)
		{
			string dir = "/proc/" + pid;
			string stat;
			uint id;
			try {
				if (!uint.TryParse(pid, out id) || id == 0) {
					return null;
				}
				stat = File.ReadAllText(dir + "/stat");
			} catch (IOException) {
				return null;
			}
			// The name sits in parentheses and may hold spaces, so fields are counted after the
			// last ')': field 3 of proc(5), the state, is fields[0].
			int close = stat.LastIndexOf(')');
			string name = stat.Substring(stat.IndexOf('(') + 1, close - stat.IndexOf('(') - 1);
			string[] fields = stat.Substring(close + 2).Split(' ');

			ManagementObject obj = new ManagementObject();
			obj.properties["Name"] = name;
			obj.properties["Description"] = name;
			obj.properties["ProcessId"] = id;
			obj.properties["ThreadCount"] = uint.Parse(fields[17]);
			// Times go from clock ticks to WMI's 100-nanosecond units.
			obj.properties["UserModeTime"] = ulong.Parse(fields[11]) * (ulong)(TimeSpan.TicksPerSecond / ticksPerSecond);
			obj.properties["KernelModeTime"] = ulong.Parse(fields[12]) * (ulong)(TimeSpan.TicksPerSecond / ticksPerSecond);
			obj.properties["CreationDate"] = CreationDate(long.Parse(fields[19]));
			obj.properties["ExecutablePath"] = Read(() => ReadLink(dir + "/exe"));
			obj.properties["CommandLine"] = Read(() => string.Join(" ",
				File.ReadAllText(dir + "/cmdline").Split(new char[] { '\0' }, StringSplitOptions.RemoveEmptyEntries)));
			Dictionary<string, string> status = Read(() => File.ReadAllLines(dir + "/status")
				.Select(line => line.Split(new char[] { ':' }, 2)).Where(pair => pair.Length == 2)
				.ToDictionary(pair => pair[0], pair => pair[1].Trim())) ?? new Dictionary<string, string>();
			obj.properties["WorkingSetSize"] = Bytes(status, "VmRSS");
			obj.properties["PageFileUsage"] = Bytes(status, "VmData");
			obj.properties["VirtualSize"] = Bytes(status, "VmSize");
			return obj;
		}

		/// <summary>A start time in ticks after boot, as CIM_DATETIME in local time.</summary>
		private static string CreationDate(long startTicks)
		{
			string btime = File.ReadAllLines("/proc/stat").First(line => line.StartsWith("btime "));
			DateTime start = DateTimeOffset.FromUnixTimeSeconds(long.Parse(btime.Substring(6)))
				.AddTicks(startTicks * (TimeSpan.TicksPerSecond / ticksPerSecond)).LocalDateTime;
			int offset = (int)TimeZoneInfo.Local.GetUtcOffset(start).TotalMinutes;
			return start.ToString("yyyyMMddHHmmss.ffffff") + (offset < 0 ? "-" : "+") + Math.Abs(offset).ToString("000");
		}

		/// <summary>A "1234 kB" line of /proc/pid/status in bytes; null where the process has none.</summary>
		private static object Bytes(Dictionary<string, string> status, string key)
		{
			string value;
			if (!status.TryGetValue(key, out value)) {
				return null;
			}
			return ulong.Parse(value.Split(' ')[0]) * 1024;
		}

		/// <summary>Null, as WMI gives, for what the process does not let us read or does not have.</summary>
		private static T Read<T>(Func<T> read) where T : class
		{
			try {
				T value = read();
				string text = value as string;
				return (text != null && text.Length == 0) ? null : value;
			} catch (Exception) {
				return null;
			}
		}

		private static string ReadLink(string path)
		{
			byte[] buffer = new byte[4096];
			int length = readlink(path, buffer, buffer.Length);
			if (length < 0) {
				throw new IOException("readlink " + path);
			}
			return System.Text.Encoding.UTF8.GetString(buffer, 0, length);
		}

		[System.Runtime.InteropServices.DllImport("libc", SetLastError = true)]
		private static extern int readlink(string path, byte[] buffer, int size);
	}
}
