/*
 * Wraps a native API instance: Authorize signs in, or resumes a session, through Module1 and then
 * caches the root node. getChildrenNodes turns a native node's children into managed
 * MegaClientNode copies, and Dispose releases the instance. Every method passes m_ApiInstance to
 * Module1, and Dispose sets that field to null.
 */
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using mega;

namespace MegaSDK
{
	public partial class MegaClientNode
	{
		public unsafe MegaClientNode(MegaNode* node)
		{
			this.m_node = node;
			// Name, handles, size and times are copied into fields here, so reading them later
			// does not go through the pointer.
			this._name = new string(node->Name);
			this._handle = node->Handle;
			this._pHandle = node->ParentHandle;
			this._size = node->Size;
			// Both flags come from the single IsFolder value, so exactly one of isFile and
			// isFolder is true.
			this._isFile = !node->IsFolder;
			this._isFolder = node->IsFolder;
			this._creationTime = node->CreationTime;
			this._modificationTime = node->ModificationTime;
		}
	}
	public partial class MegaClient
	{
		/// <summary>
		/// Signs in with email and password, or resumes the given session dump instead. On success
		/// loads the account's tree and caches its root node.
		/// </summary>
		public unsafe MegaClientResponse Authorize(string email, string pass, string session)
		{
			IntPtr emailPtr = Marshal.StringToHGlobalAnsi(email);
			IntPtr passPtr = Marshal.StringToHGlobalAnsi(pass);
			IntPtr sessionPtr = Marshal.StringToHGlobalAnsi(session);
			// A non-null session takes precedence, and email and password are then not passed on
			// at all.
			int status = session != null
				? Module1.bfc(this.m_ApiInstance, (sbyte*)sessionPtr)
				: Module1.bfd(this.m_ApiInstance, (sbyte*)emailPtr, (sbyte*)passPtr);
			// All three buffers are freed before the status is checked, so they are freed on
			// success and on failure alike.
			Marshal.FreeHGlobal(emailPtr);
			Marshal.FreeHGlobal(passPtr);
			Marshal.FreeHGlobal(sessionPtr);
			if (status == 0)
			{
				// rootNode is set only on status 0, so a refused sign-in leaves any earlier root
				// in place.
				this.rootNode = new MegaClientNode(Module1.bfa(this.m_ApiInstance));
			}
			// Keeps this client reachable until the native calls above have returned.
			GC.KeepAlive(this);
			return new MegaClientResponse(status, Module1.bfb(status));
		}

		private unsafe List<MegaClientNode> getChildrenNodes(MegaNode* node)
		{
			List<MegaClientNode> children = new List<MegaClientNode>();
			MegaNode* child;
			// Indices start at 0 and the loop stops at the first null child. For example, a root
			// holding Docs and top.txt returns nodes at 0 and 1 and null at 2, which gives a list
			// of two. A null node gives an empty list without any native call.
			for (int i = 0; node != null && (child = Module1.bfp(this.m_ApiInstance, node, i)) != null; i++)
			{
				children.Add(new MegaClientNode(child));
			}
			GC.KeepAlive(this);
			return children;
		}

		protected virtual unsafe void Dispose(bool disposing)
		{
			// The null check and the reset below make a second Dispose do nothing.
			if (this.m_ApiInstance != null)
			{
				Module1.bfq(this.m_ApiInstance);
				Module1.delete(this.m_ApiInstance, 16uL);
				this.m_ApiInstance = null;
			}
		}
	}
}
