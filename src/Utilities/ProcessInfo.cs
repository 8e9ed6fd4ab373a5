/*
 * Holds a snapshot of one process's WMI Win32_Process fields as strings and can end that process.
 * Fill resets every field, then copies the non-empty values from the first WMI row whose ProcessId
 * matches. Terminate first resolves and checks a live Process, then asks it to close its main
 * window and waits, and kills it if that fails. Each outcome is reported through TerminateEvent as
 * one of the status constants. When Terminate is given another ProcessInfo, it calls Fill on this
 * instance, so this object's fields end up describing the target process.
 */
using System;
using System.Diagnostics;
using System.Management;

namespace PortViewer.Utilities
{
	/// <summary>
	/// Handlers receive the status code and run synchronously on the thread that called Terminate.
	/// </summary>
	public delegate void ProcessTerminateEvent(int val);
	public class ProcessInfo
	{
		#region 終了ステータス
		public const int NO_PROCESS_FOUND = 0;
		public const int PROCESS_NOT_RUNNING = 1;
		public const int FAILED_TO_TERMINATE = 2;
		public const int PROCESS_TERMINATED = 3;
		public const int PROCESS_KILLED = 4;
		#endregion

		#region 定数
		/// <summary>
		/// Together these allow a graceful exit of up to 3 × 1000 ms = 3 seconds before the process
		/// is killed.
		/// </summary>
		private const int waitTime = 1000;
		private const int waitCount = 3;
		#endregion

		#region イベント
		public event ProcessTerminateEvent TerminateEvent;
		#endregion

		#region Properties
		public String CommandLine
		{
			get
			{
				return commandLine;
			}
			set
			{
				commandLine = value;
			}
		}
		public String CreationDate
		{
			get
			{
				return creationDate;
			}
			set
			{
				creationDate = value;
			}
		}
		public String Description
		{
			get
			{
				return description;
			}
			set
			{
				description = value;
			}
		}
		public String ExecutablePath
		{
			get
			{
				return executablePath;
			}
			set
			{
				executablePath = value;
			}
		}
		public String KernelModeTime
		{
			get
			{
				return kernelModeTime;
			}
			set
			{
				kernelModeTime = value;
			}
		}
		public String Name
		{
			get
			{
				return name;
			}
			set
			{
				name = value;
			}
		}
		public String PageFileUsage
		{
			get
			{
				return pageFileUsage;
			}
			set
			{
				pageFileUsage = value;
			}
		}
		/// <summary>
		/// Kept as text; an empty value marks a snapshot with no process, which Fill's result and
		/// both Terminate overloads test.
		/// </summary>
		public String ProcessId
		{
			get
			{
				return processId;
			}
			set
			{
				processId = value;
			}
		}
		public String ThreadCount
		{
			get
			{
				return threadCount;
			}
			set
			{
				threadCount = value;
			}
		}
		public String UserModeTime
		{
			get
			{
				return userModeTime;
			}
			set
			{
				userModeTime = value;
			}
		}
		public String VirtualSize
		{
			get
			{
				return virtualSize;
			}
			set
			{
				virtualSize = value;
			}
		}
		public String WorkingSetSize
		{
			get
			{
				return workingSetSize;
			}
			set
			{
				workingSetSize = value;
			}
		}
		#endregion

		#region Members
		private String commandLine = String.Empty;
		private String creationDate = String.Empty;
		private String description = String.Empty;
		private String executablePath = String.Empty;
		private String kernelModeTime = String.Empty;
		private String name = String.Empty;
		private String pageFileUsage = String.Empty;
		private String processId = String.Empty;
		private String threadCount = String.Empty;
		private String userModeTime = String.Empty;
		private String virtualSize = String.Empty;
		private String workingSetSize = String.Empty;
		#endregion

		#region Fill
		public bool Fill(String id)
		{
			// Resetting first means a failed or partial lookup never leaves values from an earlier
			// process.
			InitData();
			if (id == null || id == String.Empty) {
				return false;
			}
			int pid;
			// Parsing to int before building the query means only a plain number reaches the WQL
			// text, e.g. "1234" gives WHERE ProcessId = 1234, while "12a" returns false.
			if (!Int32.TryParse(id, out pid)) {
				return false;
			}
			ObjectQuery q = new ObjectQuery("SELECT * FROM Win32_Process WHERE ProcessId = " + pid);
			ManagementObjectSearcher srch = new ManagementObjectSearcher(q);
			ManagementObjectCollection coll = srch.Get();
			foreach (ManagementObject obj in coll) {
				// Null or empty properties are skipped, so those fields keep the empty string set
				// by InitData.
				if (CheckIfValid(obj["CommandLine"])) {
					CommandLine = obj["CommandLine"].ToString();
				}
				if (CheckIfValid(obj["CreationDate"])) {
					CreationDate = obj["CreationDate"].ToString();
				}
				if (CheckIfValid(obj["Description"])) {
					Description = obj["Description"].ToString();
				}
				if (CheckIfValid(obj["ExecutablePath"])) {
					ExecutablePath = obj["ExecutablePath"].ToString();
				}
				if (CheckIfValid(obj["KernelModeTime"])) {
					KernelModeTime = obj["KernelModeTime"].ToString();
				}
				if (CheckIfValid(obj["Name"])) {
					Name = obj["Name"].ToString();
				}
				if (CheckIfValid(obj["PageFileUsage"])) {
					PageFileUsage = obj["PageFileUsage"].ToString();
				}
				if (CheckIfValid(obj["ProcessId"])) {
					ProcessId = obj["ProcessId"].ToString();
				}
				if (CheckIfValid(obj["ThreadCount"])) {
					ThreadCount = obj["ThreadCount"].ToString();
				}
				if (CheckIfValid(obj["UserModeTime"])) {
					UserModeTime = obj["UserModeTime"].ToString();
				}
				if (CheckIfValid(obj["VirtualSize"])) {
					VirtualSize = obj["VirtualSize"].ToString();
				}
				if (CheckIfValid(obj["WorkingSetSize"])) {
					WorkingSetSize = obj["WorkingSetSize"].ToString();
				}
				obj.Dispose();
				// Only the first matching row is used.
				break;
			}
			coll.Dispose();
			srch.Dispose();
			// If no row was found, or the row had no ProcessId, this field stays empty and Fill
			// reports failure.
			if (ProcessId == String.Empty) {
				return false;
			}
			return true;
		}
		#endregion

		#region InitData()
		private void InitData()
		{
			CommandLine = String.Empty;
			CreationDate = String.Empty;
			Description = String.Empty;
			ExecutablePath = String.Empty;
			KernelModeTime = String.Empty;
			Name = String.Empty;
			PageFileUsage = String.Empty;
			ProcessId = String.Empty;
			ThreadCount = String.Empty;
			UserModeTime = String.Empty;
			VirtualSize = String.Empty;
			WorkingSetSize = String.Empty;
		}
		#endregion

		#region CheckIfValid
		private bool CheckIfValid(object target)
		{
			// A value counts only if it is non-null and its text is non-empty.
			if (target != null && target.ToString() != String.Empty) {
				return true;
			} else {
				return false;
			}
		}
		#endregion

		#region Terminate(ProcessInfo)
		public void Terminate(ProcessInfo info)
		{
			// A null or empty snapshot reports NO_PROCESS_FOUND without looking up any process.
			if (info == null || info.ProcessId == String.Empty) {
				TerminateEvent(NO_PROCESS_FOUND);
				return;
			}
			TerminateProcess(info);
		}
		#endregion
		#region Terminate()
		public void Terminate()
		{
			if (ProcessId == String.Empty) {
				TerminateEvent(NO_PROCESS_FOUND);
				return;
			}
			// Null tells GetValidProcess to use this instance's own ProcessId and to skip the
			// identity check.
			TerminateProcess(null);
		}
		#endregion
		#region TerminateProcess(ProcessInfo)
		private void TerminateProcess(ProcessInfo info)
		{
			Process process = GetValidProcess(info);
			if (process == null) {
				return;
			}
			try {
				// CloseMainWindow returns false for a process with no main window, which goes
				// straight to Kill; when it returns true, the loop waits up to three times for
				// 1000 ms each.
				if (process.CloseMainWindow()) {
					for (int i = 0; i < waitCount; i++) {
						if (process.WaitForExit(waitTime)) {
							TerminateEvent(PROCESS_TERMINATED);
							return;
						}
					}
				}
				// Also reached when the close request was sent but the process was still running
				// after all three waits.
				process.Kill();
				TerminateEvent(PROCESS_KILLED);
			} catch {
				TerminateEvent(FAILED_TO_TERMINATE);
			} finally {
				// The Process object returned by GetValidProcess is disposed on every exit from
				// this method.
				process.Dispose();
			}
		}
		#endregion

		#region GetValidProcess(ProcessInfo)
		private Process GetValidProcess(ProcessInfo info)
		{
			Process process = null;
			String id = (info == null) ? ProcessId : info.ProcessId;
			try {
				// A non-numeric id and a process that no longer exists both land in the catch as
				// NO_PROCESS_FOUND.
				process = Process.GetProcessById(Int32.Parse(id));
			} catch {
				TerminateEvent(NO_PROCESS_FOUND);
				return null;
			}
			// HasExited throws when the process denies us its state, and that is reported as
			// FAILED_TO_TERMINATE.
			try {
				if (process.HasExited) {
					process.Dispose();
					TerminateEvent(PROCESS_NOT_RUNNING);
					return null;
				}
			} catch {
				process.Dispose();
				TerminateEvent(FAILED_TO_TERMINATE);
				return null;
			}
			// With a snapshot given, the live process must still match it: Fill reloads this
			// instance from WMI, then the id, name, creation date and path are compared, so a
			// reused id with a different creation date is rejected.
			if (info != null) {
				if (!Fill(id)) {
					process.Dispose();
					TerminateEvent(FAILED_TO_TERMINATE);
					return null;
				}
				if (info.ProcessId != ProcessId ||
				    info.Name != Name ||
				    info.CreationDate != CreationDate ||
				    info.ExecutablePath != ExecutablePath) {
					process.Dispose();
					TerminateEvent(FAILED_TO_TERMINATE);
					return null;
				}
			}
			// The caller owns the returned Process and must dispose it.
			return process;
		}
		#endregion
	}
}
