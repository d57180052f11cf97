namespace app
{
	/// <summary>
	/// The body's nodes a part hangs on, as CharaCreatePartsBody's PARTS_NODE_NAMES lists them
	/// ("parts_body", "parts_head"); the Parts_&lt;region&gt; data stores it as a byte.
	/// </summary>
	public enum CharaCreatePartsParentNodes
	{
		Body = 0,
		Head = 1,
	}
}
