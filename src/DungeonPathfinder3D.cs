using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// A* over the dungeon grid. A step is one cell along x or z, or a stair: three cells along x or
/// z and one up or down. The cost of each step comes from the caller; the search adds the
/// straight distance to the end as its estimate. A path never returns to a cell it took, and a
/// stair takes the two cells it passes on both of its levels.
/// </summary>
public class DungeonPathfinder3D
{
    public class Node
    {
        public Vector3Int Position { get; private set; }
        public Node Previous { get; set; }
        /// <summary>
        /// Cells the best path to this node has taken, stair cells included, but not this node.
        /// </summary>
        public HashSet<Vector3Int> PreviousSet { get; private set; }
        public float Cost { get; set; }

        public Node(Vector3Int position)
        {
            Position = position;
            PreviousSet = new HashSet<Vector3Int>();
        }
    }

    public struct PathCost
    {
        public bool traversable;
        public float cost;
        public bool isStairs;
    }

    // Four level steps, then eight stair steps.
    static readonly Vector3Int[] neighbors =
    {
        new Vector3Int(1, 0, 0), new Vector3Int(-1, 0, 0), new Vector3Int(0, 0, 1), new Vector3Int(0, 0, -1),
        new Vector3Int(3, 1, 0), new Vector3Int(-3, 1, 0), new Vector3Int(0, 1, 3), new Vector3Int(0, 1, -3),
        new Vector3Int(3, -1, 0), new Vector3Int(-3, -1, 0), new Vector3Int(0, -1, 3), new Vector3Int(0, -1, -3),
    };

    Grid3D<Node> grid;
    List<Node> nodes = new List<Node>();
    PriorityQueue<Node, float> queue = new PriorityQueue<Node, float>();
    HashSet<Node> closed = new HashSet<Node>();
    Vector3Int[] stairCells = new Vector3Int[4];

    public DungeonPathfinder3D(Vector3Int size)
    {
        grid = new Grid3D<Node>(size, Vector3Int.zero);

        for (int x = 0; x < size.x; x++)
            for (int y = 0; y < size.y; y++)
                for (int z = 0; z < size.z; z++)
                {
                    var node = new Node(new Vector3Int(x, y, z));
                    grid[node.Position] = node;
                    nodes.Add(node);
                }
    }

    /// <summary>
    /// Cells from start to end inclusive, or null when end can't be reached. A stair step lists
    /// only the cell it lands on.
    /// </summary>
    public List<Vector3Int> FindPath(Vector3Int start, Vector3Int end, Func<Node, Node, PathCost> costFunction)
    {
        // Clears what the previous search left in the nodes.
        foreach (var node in nodes)
        {
            node.Previous = null;
            node.Cost = float.PositiveInfinity;
            node.PreviousSet.Clear();
        }
        queue.Clear();
        closed.Clear();

        var startNode = grid[start];
        startNode.Cost = 0;
        queue.Enqueue(startNode, 0);

        while (queue.TryDequeue(out Node node, out float _))
        {
            // A node can sit in the queue more than once; only its first, cheapest turn counts.
            if (!closed.Add(node)) continue;

            if (node.Position == end) return ReconstructPath(node);

            foreach (var offset in neighbors)
            {
                var position = node.Position + offset;
                if (!grid.InBounds(position)) continue;

                var neighbor = grid[position];
                if (closed.Contains(neighbor) || node.PreviousSet.Contains(position)) continue;

                bool isStairs = offset.y != 0;
                if (isStairs && !StairCellsFree(node, offset)) continue;

                var pathCost = costFunction(node, neighbor);
                if (!pathCost.traversable) continue;

                float newCost = node.Cost + pathCost.cost;
                if (newCost < neighbor.Cost)
                {
                    neighbor.Previous = node;
                    neighbor.Cost = newCost;

                    // The neighbour's path is this node's path plus this node, and the stair cells.
                    neighbor.PreviousSet.Clear();
                    neighbor.PreviousSet.UnionWith(node.PreviousSet);
                    neighbor.PreviousSet.Add(node.Position);
                    if (isStairs) neighbor.PreviousSet.UnionWith(stairCells);

                    queue.Enqueue(neighbor, newCost + Vector3Int.Distance(position, end));
                }
            }
        }

        return null;
    }

    //Fills stairCells with the four cells a stair passes and checks the path hasn't taken any.
    bool StairCellsFree(Node node, Vector3Int offset)
    {
        var horizontal = new Vector3Int(Math.Sign(offset.x), 0, Math.Sign(offset.z));
        var vertical = new Vector3Int(0, offset.y, 0);
        stairCells[0] = node.Position + horizontal;
        stairCells[1] = node.Position + horizontal * 2;
        stairCells[2] = node.Position + horizontal + vertical;
        stairCells[3] = node.Position + horizontal * 2 + vertical;

        return !node.PreviousSet.Overlaps(stairCells);
    }

    List<Vector3Int> ReconstructPath(Node node)
    {
        var result = new List<Vector3Int>();

        // Walks back from the end, then flips the list to run from the start.
        while (node != null)
        {
            result.Add(node.Position);
            node = node.Previous;
        }

        result.Reverse();
        return result;
    }
}
