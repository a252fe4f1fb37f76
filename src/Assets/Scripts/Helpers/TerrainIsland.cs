using System.Collections.Generic;

// A set of touching water blocks, joined union-find style.
public class TerrainIsland
{
    public List<TerrainBlock> InnerBlocks = new List<TerrainBlock>();

    private TerrainIsland _parent;
    private bool _joined;

    // Puts this island and other in the same set.
    public void ReparentIslands(TerrainIsland other)
    {
        TerrainIsland root = GetRoot();
        TerrainIsland otherRoot = other.GetRoot();
        if (root != otherRoot)
        {
            root._parent = otherRoot;
        }
    }

    // Moves this island's blocks into its set's root, and lists the root once.
    public void JoinIsland(List<TerrainIsland> finalIslands)
    {
        TerrainIsland root = GetRoot();
        if (!root._joined)
        {
            root._joined = true;
            finalIslands.Add(root);
        }
        if (root != this)
        {
            root.InnerBlocks.AddRange(InnerBlocks);
            InnerBlocks.Clear();
        }
    }

    private TerrainIsland GetRoot()
    {
        TerrainIsland root = this;
        while (root._parent != null)
        {
            root = root._parent;
        }
        // Path compression.
        TerrainIsland island = this;
        while (island != root)
        {
            TerrainIsland next = island._parent;
            island._parent = root;
            island = next;
        }
        return root;
    }
}
