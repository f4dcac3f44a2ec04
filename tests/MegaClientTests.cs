using System;
using System.IO;
using System.Linq;
using MegaSDK;
using Xunit;

public class MegaClientTests : IDisposable
{
	/// <summary>
	/// xUnit builds a new instance for each test, so each test gets its own temp folder.
	/// </summary>
	private readonly string cache = Directory.CreateTempSubdirectory().FullName;

	private readonly MegaClient client;

	public MegaClientTests()
	{
		Directory.CreateDirectory(Path.Combine(cache, "a@b.c", "Docs"));
		// "hello" is five bytes, which is the size ChildrenByNodeAndByHandle expects for note.txt.
		File.WriteAllText(Path.Combine(cache, "a@b.c", "Docs", "note.txt"), "hello");
		File.WriteAllText(Path.Combine(cache, "a@b.c", "top.txt"), "hi");
		client = new MegaClient(cache);
	}

	public void Dispose()
	{
		// In DisposeTwiceDoesNothingMore this is the third Dispose on the same client.
		client.Dispose();
		Directory.Delete(cache, true);
	}

	[Fact]
	public void SignInAcceptsAnAccountFolderAndRefusesAnUnknownEmail()
	{
		using MegaClient other = new MegaClient(cache);
		MegaClientResponse refused = other.Authorize("x@y.z", "pw");
		Assert.True(refused.StatusCode < 0);
		Assert.Contains("no account", refused.Description);
		// A refused sign-in leaves no root node.
		Assert.Null(other.getRootNode());
		Assert.Equal(0, client.Authorize("a@b.c", "pw").StatusCode);
	}

	[Fact]
	public void RootNodeIsTheAccountFolderAfterSignIn()
	{
		Assert.Null(client.getRootNode());
		client.Authorize("a@b.c", "pw");
		MegaClientNode root = client.getRootNode();
		Assert.True(root.isFolder);
		Assert.Equal("/", client.getNodePath(root.Handle));
	}

	[Fact]
	public void ChildrenByNodeAndByHandle()
	{
		client.Authorize("a@b.c", "pw");
		// Docs is first because the children come back in the order Docs, then top.txt.
		MegaClientNode docs = client.getChildrenNodes(client.getRootNode()).First();
		Assert.Equal(new[] { "Docs", "top.txt" }, client.getChildrenNodes(client.getRootNode().Handle).Select(n => n.Name));
		MegaClientNode note = Assert.Single(client.getChildrenNodes(docs));
		Assert.Equal(5uL, note.Size);
		Assert.Empty(client.getChildrenNodes(note));
		// Handle 0 yields an empty list rather than an error.
		Assert.Empty(client.getChildrenNodes(0uL));
	}

	[Fact]
	public void NodeByPathAndByHandle()
	{
		client.Authorize("a@b.c", "pw");
		MegaClientNode note = client.getNodeByPath("/Docs/note.txt");
		Assert.True(note.isFile);
		Assert.Equal(note.ParentHandle, client.getNodeByPath("/Docs").Handle);
		Assert.Equal("note.txt", client.getNodeByHandle(note.Handle).Name);
		// Unknown paths and handles give null.
		Assert.Null(client.getNodeByPath("/Docs/none.txt"));
		Assert.Null(client.getNodeByHandle(999uL));
	}

	[Fact]
	public void NodePath()
	{
		client.Authorize("a@b.c", "pw");
		Assert.Equal("/Docs/note.txt", client.getNodePath(client.getNodeByPath("/Docs/note.txt").Handle));
	}

	[Fact]
	public void SessionDumpResumesTheSameAccount()
	{
		// There is no session dump before sign-in.
		Assert.Null(client.GetDumpSession());
		client.Authorize("a@b.c", "pw");
		using MegaClient resumed = new MegaClient(cache);
		// A second client over the same cache resumes from the dump alone, since email and
		// password are not used when a session is given.
		Assert.Equal(0, resumed.Authorize(null, null, client.GetDumpSession()).StatusCode);
		// Handles match across both clients, so the same cache yields the same handles.
		Assert.Equal(client.getRootNode().Handle, resumed.getRootNode().Handle);
		Assert.Equal(client.getNodeByPath("/top.txt").Handle, resumed.getNodeByPath("/top.txt").Handle);
	}

	[Fact]
	public void DisposeTwiceDoesNothingMore()
	{
		client.Dispose();
		client.Dispose();
	}
}
