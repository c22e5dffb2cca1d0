using System;
using System.Collections.Generic;
using UnityEngine;

using Graphs;

/// <summary>
/// Prim's algorithm over a plain edge list. Each round rescans every edge, so the cost grows with
/// vertices times edges. An empty edge list returns an empty tree.
/// </summary>
public static class Prim 
{
    //Finds the MST with the smallest distances between nodes.
    //Meaning the paths between rooms are closest to each other.
    public static List<Edge> MinimumSpanningTree(List<Edge> edges, Vertex start)
    {
        var allVertexes = new HashSet<Vertex>(); //stores all start/end points in the map.
        var used = new HashSet<Vertex>(); //stores nodes that are connected to the start node.
        var mst = new List<Edge>();

        //Used to store all the starting and ending nodes.
        foreach (var edge in edges)
        {
            allVertexes.Add(edge.U);
            allVertexes.Add(edge.V);
        }

        used.Add(start); //Adds starting node first to be explored first.

        //Explores the start nodes and all paths connected to it. 
        while (allVertexes.Count > 0)
        {
            //Checks to see if there are any connected nodes which remain unexplored.
            bool foundEdge = false;
            Edge minimumWeightEdge = null; 
            float minimumWeight = Mathf.Infinity; //stores the path with the smallest distance between the start and end node.

            //finds the shortest edge that leads from a used node to an unused one.
            foreach (var edge in edges)
            {
                // Counts how many ends of this edge are still outside the tree.
                int countVertices = 0;
                if (!used.Contains(edge.U)) countVertices++;
                if (!used.Contains(edge.V)) countVertices++;
                // An edge qualifies only with exactly one end outside the tree, so it grows the
                // tree and never closes a cycle. Ties keep the first edge seen.
                if (countVertices == 1 && edge.Distance < minimumWeight)
                {
                    minimumWeightEdge = edge;
                    minimumWeight = edge.Distance;
                    foundEdge = true;
                }
            }
            // Stops when no edge links the tree to an unreached vertex. Vertices not connected to
            // start are left out of the result.
            if (!foundEdge) break;

            //adds to minimum spanning Tree and marks both nodes as used.
            mst.Add(minimumWeightEdge);
            // The loop runs until every vertex has been removed here, or until no qualifying edge
            // is left.
            allVertexes.Remove(minimumWeightEdge.U);
            allVertexes.Remove(minimumWeightEdge.V);
            used.Add(minimumWeightEdge.U);
            used.Add(minimumWeightEdge.V);
        }

        return mst;
    }

    //Edge defines the relation between two nodes.
    public class Edge : Graphs.Edge
    {
        public float Distance { get; private set; }

        public Edge(Vertex u, Vertex v) : base(u, v)
        {
            // Distance is fixed when the edge is built. Moving a vertex afterwards does not update
            // it.
            Distance = Vector3.Distance(u.Position, v.Position);  // Calculates the distance between two vertexes.
        }

        // Sees if the edges are equal
        public static bool operator ==(Edge left, Edge right)
        {
            // Direction is ignored, so (A,B) equals (B,A).
            return left.U == right.U && left.V == right.V || left.U == right.V && left.V == right.U;
        }

        public static bool operator !=(Edge left, Edge right)
        {
            return !(left == right);
        }

        public override bool Equals(object obj)
        {
            var edge = obj as Edge;
            // "is not null" skips the overloaded ==, so a null or foreign object never reaches the
            // operator.
            return edge is not null && this == edge;
        }

        public bool Equals(Edge e)
        {
            return this == e;
        }

        // Basic hashing function so we can use them in a HastSet
        public override int GetHashCode()
        {
            // XOR is symmetric, so (A,B) and (B,A) hash the same, which matches the equality
            // above.
            return U.GetHashCode() ^ V.GetHashCode();
        }
    }
}
