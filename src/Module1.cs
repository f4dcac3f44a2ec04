/*
 * Wraps a native API behind managed classes. MegaClient keeps a pointer to a native API instance,
 * which the path constructor builds. Its lookup methods pass a handle or an ANSI path string to
 * Module1 calls and wrap each non-null native node pointer in a MegaClientNode. MegaClientResponse
 * carries a status code plus, depending on the constructor, a copied description, a node and its
 * handle, or a memory stream. The parameterless MegaClient constructor never sets the API pointer,
 * so the native-calling methods need the path constructor to have run first.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using mega;

namespace MegaSDK
{
	public class MegaClientAccountInfo
	{
		public long FreeSize;

		public long TotalSize;

		public long UsedSize;
	}
	public partial class MegaClientNode
	{
		private string _originName;

		private string _originPath;

		private string _name;

		private string _path;

		private ulong _size;

		private ulong _handle;

		private ulong _pHandle;

		private bool _isFile;

		private bool _isFolder;

		private ulong _creationTime;

		private ulong _modificationTime;

		/// <summary>
		/// Public raw native node pointer; the parameterless constructor leaves it null, and the
		/// properties below read only their managed backing fields, never this pointer.
		/// </summary>
		public unsafe MegaNode* m_node;

		public unsafe MegaClientNode()
		{
			this.m_node = null;
		}

		public string Name
		{
			get
			{
				return this._name;
			}
			set
			{
				this._name = value;
			}
		}

		public string Path
		{
			get
			{
				return this._path;
			}
			set
			{
				this._path = value;
			}
		}

		public ulong Size
		{
			get
			{
				return this._size;
			}
			set
			{
				this._size = value;
			}
		}

		public ulong ParentHandle
		{
			get
			{
				return this._pHandle;
			}
			set
			{
				this._pHandle = value;
			}
		}

		public ulong Handle
		{
			get
			{
				return this._handle;
			}
			set
			{
				this._handle = value;
			}
		}

		public bool isFile
		{
			// U1 marshals the bool as a single byte when it crosses into native code, instead of
			// the default four-byte form.
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this._isFile;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this._isFile = value;
			}
		}

		public bool isFolder
		{
			[return: MarshalAs(UnmanagedType.U1)]
			get
			{
				return this._isFolder;
			}
			[param: MarshalAs(UnmanagedType.U1)]
			set
			{
				this._isFolder = value;
			}
		}

		public ulong ModificationTime
		{
			get
			{
				return this._modificationTime;
			}
			set
			{
				this._modificationTime = value;
			}
		}

		public ulong CreationTime
		{
			get
			{
				return this._creationTime;
			}
			set
			{
				this._creationTime = value;
			}
		}
	}
	public class MegaClientResponse
	{
		public int StatusCode;

		public string Description;

		public ulong HandleObject;

		public MegaClientNode NodeObject;

		public bool BoolValue;

		public MemoryStream DataStream;

		/// <summary>
		/// The description must point to a zero-terminated byte string, which is copied into a
		/// managed string. The node must be non-null because its Handle is read into HandleObject.
		/// </summary>
		public unsafe MegaClientResponse(int statusCode, sbyte* description, MegaClientNode node, MemoryStream stream)
		{
			this.StatusCode = statusCode;
			this.Description = new string(description);
			this.NodeObject = node;
			this.HandleObject = node.Handle;
			this.DataStream = stream;
		}

		public unsafe MegaClientResponse(int statusCode, sbyte* description, MegaClientNode node)
		{
			this.StatusCode = statusCode;
			this.Description = new string(description);
			this.NodeObject = node;
			this.HandleObject = node.Handle;
			GC.KeepAlive(this);
		}

		/// <summary>
		/// NodeObject and DataStream stay null with this overload; only the raw handle is kept.
		/// </summary>
		public unsafe MegaClientResponse(int statusCode, sbyte* description, ulong handle)
		{
			this.StatusCode = statusCode;
			this.Description = new string(description);
			this.HandleObject = handle;
		}

		public unsafe MegaClientResponse(int statusCode, sbyte* description)
		{
			this.StatusCode = statusCode;
			this.Description = new string(description);
		}

		/// <summary>
		/// Description stays null here, unlike the overloads that copy a native string.
		/// </summary>
		public MegaClientResponse(int statusCode)
		{
			this.StatusCode = statusCode;
		}
	}
	public partial class MegaClient : IDisposable
	{
		private unsafe MegaApi* m_ApiInstance;

		private MegaClientNode rootNode;

		private string tempPath;

		public unsafe MegaClient(string path)
		{
			this.rootNode = null;
			this.tempPath = path;
			// The ANSI copy comes from the unmanaged heap; the finally block below frees it when
			// the build is done.
			IntPtr intPtr = Marshal.StringToHGlobalAnsi(path);
			sbyte* value = (sbyte*)intPtr.ToPointer();
			// A 16-byte block from Module1.@new receives the native instance. If bfo throws before
			// constructed becomes true, the finally block passes the block to Module1.delete.
			MegaApi* megaApi = (MegaApi*)Module1.@new(16uL);
			MegaApi* apiInstance;
			bool constructed = false;
			try
			{
				// A null allocation leaves apiInstance null without throwing, so m_ApiInstance
				// ends up null.
				if (megaApi != null)
				{
					apiInstance = Module1.bfo(megaApi, null, value, null, 1u, 0);
				}
				else
				{
					apiInstance = null;
				}
				constructed = true;
			}
			finally
			{
				if (!constructed)
				{
					Module1.delete(megaApi, 16uL);
				}
				Marshal.FreeHGlobal(intPtr);
			}
			this.m_ApiInstance = apiInstance;
			// These two calls run only after the instance pointer is stored.
			Module1.bfn(3u);
			Module1.bfm(true);
			GC.KeepAlive(this);
		}

		public MegaClient()
		{
			this.rootNode = null;
		}

		/// <summary>
		/// Resolves the handle to a native node, then copies the string that bfk returns for that
		/// node into a managed string.
		/// </summary>
		public unsafe string getNodePath(ulong handle)
		{
			MegaNode* node = Module1.bfl(m_ApiInstance, handle);
			string result = new string(Module1.bfk(m_ApiInstance, node));
			GC.KeepAlive(this);
			return result;
		}

		public MegaClientResponse Authorize(string email, string pass)
		{
			return this.Authorize(email, pass, null);
		}

		/// <summary>
		/// The parent must be non-null; only its Handle is used, resolved afresh to a native node
		/// before the pointer overload runs.
		/// </summary>
		public unsafe List<MegaClientNode> getChildrenNodes(MegaClientNode parent)
		{
			MegaApi* apiInstance = this.m_ApiInstance;
			ulong handle = parent.Handle;
			MegaNode* node = Module1.bfl(apiInstance, handle);
			GC.KeepAlive(this);
			return this.getChildrenNodes(node);
		}

		public unsafe List<MegaClientNode> getChildrenNodes(ulong id)
		{
			MegaNode* node = Module1.bfl(this.m_ApiInstance, id);
			GC.KeepAlive(this);
			return this.getChildrenNodes(node);
		}

		public unsafe MegaClientNode getNodeByPath(string path)
		{
			// The ANSI copy is freed right after the lookup returns, before the result is wrapped;
			// a null node yields null.
			IntPtr intPtr = Marshal.StringToHGlobalAnsi(path);
			sbyte* value = (sbyte*)intPtr.ToPointer();
			MegaNode* node = Module1.bes(this.m_ApiInstance, value, null);
			Marshal.FreeHGlobal(intPtr);
			if (node != null)
			{
				GC.KeepAlive(this);
				return new MegaClientNode(node);
			}
			return null;
		}

		/// <summary>
		/// Same handle lookup as getChildrenNodes, but returns null instead of wrapping when no
		/// native node comes back.
		/// </summary>
		public unsafe MegaClientNode getNodeByHandle(ulong handle)
		{
			MegaNode* node = Module1.bfl(this.m_ApiInstance, handle);
			if (node != null)
			{
				GC.KeepAlive(this);
				return new MegaClientNode(node);
			}
			return null;
		}

		public MegaClientNode getRootNode()
		{
			// Only returns the cached field, which a successful Authorize assigns; before that
			// it is null.
			return this.rootNode;
		}

		public unsafe string GetDumpSession()
		{
			// bej is called twice, first only as a null test and then again to copy its string.
			if (Module1.bej(this.m_ApiInstance) != null)
			{
				string result = new string(Module1.bej(this.m_ApiInstance));
				GC.KeepAlive(this);
				return result;
			}
			GC.KeepAlive(this);
			return null;
		}

		/// <summary>
		/// Delegates cleanup to Dispose(true), then suppresses finalization so the same cleanup is
		/// not repeated by a finalizer.
		/// </summary>
		public void Dispose()
		{
			this.Dispose(true);
			GC.SuppressFinalize(this);
			GC.KeepAlive(this);
		}
	}
}
