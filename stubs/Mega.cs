// Stand-in for the native cloud-storage SDK (namespace mega, reached through Module1) and for the
// storage service behind it, neither of which can be had here. The account <email> is the folder
// <cache folder>/<email>: the folders and files under it are that account's drive, the account
// folder being the root. Sign-in accepts any password for an account folder that exists.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;

namespace mega
{
	public struct MegaApi
	{
		public IntPtr State;
	}

	public unsafe struct MegaNode
	{
		public ulong Handle, ParentHandle, Size, CreationTime, ModificationTime;

		public bool IsFolder;

		public sbyte* Name, Path;
	}

	internal class ApiState
	{
		public string BasePath, Email;

		public IntPtr Dump;

		public List<IntPtr> Nodes = new List<IntPtr>();
	}

	public static unsafe class Module1
	{
		private static uint logLevel;

		private static bool logToConsole;

		private static readonly Dictionary<int, IntPtr> descriptions = new Dictionary<int, IntPtr>
		{
			[0] = Marshal.StringToHGlobalAnsi("No error"),
			[-2] = Marshal.StringToHGlobalAnsi("Invalid argument: the email is empty"),
			[-9] = Marshal.StringToHGlobalAnsi("Not found: no account for this email")
		};

		private static ApiState Of(MegaApi* api) => (ApiState)GCHandle.FromIntPtr(api->State).Target;

		private static MegaNode* Find(MegaApi* api, Func<IntPtr, bool> match) => (MegaNode*)Of(api).Nodes.FirstOrDefault(match);

		private static void Log(uint level, string text)
		{
			if (logToConsole && level <= logLevel)
				Console.WriteLine(text);
		}

		public static void* @new(ulong size) => Marshal.AllocHGlobal((IntPtr)(long)size).ToPointer();

		public static void delete(void* storage, ulong size) => Marshal.FreeHGlobal((IntPtr)storage);

		public static MegaApi* bfo(MegaApi* storage, sbyte* appKey, sbyte* basePath, sbyte* userAgent, uint workers, int fsEvents)
		{
			storage->State = GCHandle.ToIntPtr(GCHandle.Alloc(new ApiState { BasePath = new string(basePath) }));
			return storage;
		}

		public static void bfn(uint level) => logLevel = level;

		public static void bfm(bool enabled) => logToConsole = enabled;

		public static MegaNode* bfl(MegaApi* api, ulong handle) => Find(api, n => ((MegaNode*)n)->Handle == handle);

		public static sbyte* bfk(MegaApi* api, MegaNode* node) => node == null ? null : node->Path;

		public static MegaNode* bes(MegaApi* api, sbyte* path, MegaNode* baseNode)
		{
			string wanted = new string(path);
			return Find(api, n => new string(((MegaNode*)n)->Path) == wanted);
		}

		public static sbyte* bej(MegaApi* api) => (sbyte*)Of(api).Dump;

		// Signs in to the account folder of email, whatever the password; returns 0 or a negative status.
		public static int bfd(MegaApi* api, sbyte* email, sbyte* password)
		{
			ApiState state = Of(api);
			string account = new string(email);
			int status = account.Length == 0 ? -2 : Directory.Exists(Path.Combine(state.BasePath, account)) ? 0 : -9;
			Log(3, $"login {account}: {status}");
			if (status == 0)
			{
				Marshal.FreeHGlobal(state.Dump);
				state.Email = account;
				state.Dump = Marshal.StringToHGlobalAnsi(account);
			}
			return status;
		}

		// Resumes the session that bej dumped, as bfd does.
		public static int bfc(MegaApi* api, sbyte* session) => bfd(api, session, null);

		// The description of a status that bfd or bfc returned.
		public static sbyte* bfb(int status) => (sbyte*)descriptions[status];

		// Loads the signed-in account's tree and returns its root node.
		public static MegaNode* bfa(MegaApi* api)
		{
			ApiState state = Of(api);
			Log(3, $"fetching nodes of {state.Email}");
			FreeNodes(state);
			Add(state, new DirectoryInfo(Path.Combine(state.BasePath, state.Email)), 0, "/");
			return (MegaNode*)state.Nodes[0];
		}

		// The index-th child of node, or null past the last.
		public static MegaNode* bfp(MegaApi* api, MegaNode* node, int index) => (MegaNode*)Of(api).Nodes.Where(n => ((MegaNode*)n)->ParentHandle == node->Handle).ElementAtOrDefault(index);

		// Destroys the API built in place by bfo, freeing its nodes and session dump.
		public static void bfq(MegaApi* api)
		{
			ApiState state = Of(api);
			FreeNodes(state);
			Marshal.FreeHGlobal(state.Dump);
			GCHandle.FromIntPtr(api->State).Free();
		}

		private static void Add(ApiState state, FileSystemInfo entry, ulong parent, string path)
		{
			MegaNode* node = (MegaNode*)Marshal.AllocHGlobal(sizeof(MegaNode));
			*node = new MegaNode
			{
				Handle = (ulong)state.Nodes.Count + 1,
				ParentHandle = parent,
				Size = entry is FileInfo file ? (ulong)file.Length : 0,
				CreationTime = (ulong)new DateTimeOffset(entry.CreationTimeUtc).ToUnixTimeSeconds(),
				ModificationTime = (ulong)new DateTimeOffset(entry.LastWriteTimeUtc).ToUnixTimeSeconds(),
				IsFolder = entry is DirectoryInfo,
				Name = (sbyte*)Marshal.StringToHGlobalAnsi(entry.Name),
				Path = (sbyte*)Marshal.StringToHGlobalAnsi(path)
			};
			state.Nodes.Add((IntPtr)node);
			if (entry is DirectoryInfo folder)
				foreach (FileSystemInfo child in folder.EnumerateFileSystemInfos().OrderBy(c => c.Name, StringComparer.Ordinal))
					Add(state, child, node->Handle, path.TrimEnd('/') + "/" + child.Name);
		}

		private static void FreeNodes(ApiState state)
		{
			foreach (IntPtr node in state.Nodes)
			{
				Marshal.FreeHGlobal((IntPtr)((MegaNode*)node)->Name);
				Marshal.FreeHGlobal((IntPtr)((MegaNode*)node)->Path);
				Marshal.FreeHGlobal(node);
			}
			state.Nodes.Clear();
		}
	}
}
