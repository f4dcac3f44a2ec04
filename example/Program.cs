// Signs in, walks the drive, looks a path up, dumps the session and closes the client.
using System;
using MegaSDK;

// Cache folder, email and password are required and the path is optional, so fewer than three
// arguments only prints the usage line.
if (args.Length < 3)
{
	Console.WriteLine("arguments: <cache folder> <email> <password> [path]");
	return;
}

using MegaClient client = new MegaClient(args[0]);
MegaClientResponse response = client.Authorize(args[1], args[2]);
Console.WriteLine($"status {response.StatusCode}: {response.Description}");
// Status 0 means success, and only then are the tree and the optional path looked up.
if (response.StatusCode == 0)
{
	Print(client.getRootNode());
	if (args.Length > 3)
	{
		MegaClientNode found = client.getNodeByPath(args[3]);
		if (found == null)
			Console.WriteLine($"nothing at {args[3]}");
		else
		{
			Console.WriteLine($"at {args[3]}: {found.Name}, handle {found.Handle}");
			// Looks the handle back up, so a found node prints its own name a second time.
			Console.WriteLine($"by handle {found.Handle}: {client.getNodeByHandle(found.Handle)?.Name ?? "nothing"}");
		}
	}
}
// Runs whatever the sign-in status was.
Console.WriteLine($"session: {client.GetDumpSession()}");

void Print(MegaClientNode node)
{
	Console.WriteLine($"{node.Handle} {client.getNodePath(node.Handle)} {node.Size} {(node.isFile ? "file" : "folder")}");
	// Recursing prints the whole tree below the root depth-first, one line per node.
	foreach (MegaClientNode child in client.getChildrenNodes(node))
		Print(child);
}
