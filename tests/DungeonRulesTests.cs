/*
 * Checks the dungeon's building blocks on small inputs built by hand: the Delaunay3D edge set on
 * degenerate and near-flat points, Prim's spanning tree, DungeonPathfinder3D under cost functions
 * made up in the tests, and Generator3D.Room overlap. No scene is loaded and no frame is run; each
 * test calls the class directly and checks exact counts, cell lists or the number of groups
 * GameTest.Groups finds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Graphs;
using UnityEngine;
using Xunit;

public class DungeonRulesTests
{
    static Vertex V(float x, float y, float z) => new Vertex(new Vector3(x, y, z));

    [Fact]
    public void DelaunayJoinsDegenerateSetsIntoOneGraphOfInputVertices()
    {
        // Spaced 2 apart, these give a 3×3×3 lattice of 27 points, 16 points on the plane y = 1.5,
        // 4 points on one line, and 25 random cell centres drawn with seed 3 so the set repeats.
        float[] h = { 0.5f, 2.5f, 4.5f, 6.5f };
        var random = new System.Random(3);
        var sets = new List<List<Vertex>>
        {
            (from x in h.Take(3) from y in h.Take(3) from z in h.Take(3) select V(x, y, z)).ToList(),
            (from x in h from z in h select V(x, 1.5f, z)).ToList(),
            h.Select(x => V(x, 0.5f, 0.5f)).ToList(),
            Enumerable.Range(0, 25).Select(_ => V(random.Next(20) + 0.5f, random.Next(4) + 0.5f, random.Next(20) + 0.5f)).ToList(),
        };
        foreach (var set in sets)
        {
            // Keyed by reference, so an edge end counts only if it is one of the input objects
            // itself, not another Vertex at the same place.
            var index = new Dictionary<Vertex, int>(ReferenceEqualityComparer.Instance);
            for (int i = 0; i < set.Count; i++) index[set[i]] = i;
            var edges = Delaunay3D.Triangulate(set).Edges;

            Assert.All(edges, e => Assert.True(index.ContainsKey(e.U) && index.ContainsKey(e.V) && e.U != e.V));
            // Each edge becomes (lower index, higher index), so one pair written both ways shows
            // up as a duplicate in the Distinct check.
            var pairs = edges.Select(e => (Math.Min(index[e.U], index[e.V]), Math.Max(index[e.U], index[e.V]))).ToList();
            Assert.Equal(pairs.Count, pairs.Distinct().Count());
            Assert.All(set, v => Assert.Contains(edges, e => e.U == v || e.V == v));
            Assert.Equal(1, GameTest.Groups(set, edges.Select(e => (e.U, e.V))));
        }
    }

    [Fact]
    public void DelaunayKeepsOnlyEdgesWithAnEmptySphereOnNearFlatSets()
    {
        // Four room centres on one level and one two levels down, as the example's rooms lie.
        // Every sphere through (1,3,10) and (9.5,3,14.5) holds one of the other two on that level.
        var set = new List<Vertex> { V(3.5f, 3, 17.5f), V(1, 3, 10), V(7.5f, 3, 9), V(9.5f, 3, 14.5f), V(12.5f, 1, 6.5f) };

        var pairs = Delaunay3D.Triangulate(set).Edges
            .Select(e => (Math.Min(set.IndexOf(e.U), set.IndexOf(e.V)), Math.Max(set.IndexOf(e.U), set.IndexOf(e.V))));

        // For a = 0 this gives b = 1..4 and for a = 4 nothing: the 10 pairs of five points minus
        // (1,3), 9 in all, in the order tuples sort, first item then second.
        var expected = from a in Enumerable.Range(0, 5) from b in Enumerable.Range(a + 1, 4 - a) where (a, b) != (1, 3) select (a, b);
        Assert.Equal(expected, pairs.OrderBy(p => p));
    }

    [Fact]
    public void PrimPicksTheShortestTreeWhateverTheEdgeDirection()
    {
        Vertex a = V(0, 0, 0), b = V(4, 0, 0), c = V(4, 0, 3), d = V(0, 0, 2);
        // AD 2, BC 3, AB 4, CD ~4.12, AC 5: the tree is AD, BC, AB.
        var edges = new List<Prim.Edge> { new(a, b), new(b, c), new(c, d), new(d, a), new(a, c) };

        // Starting from c rather than a must still give the same three edges, 2 + 3 + 4 = 9 long.
        var tree = Prim.MinimumSpanningTree(edges, c);

        Assert.Equal(3, tree.Count);
        // The expected edges are written reversed, so this holds only if Prim.Edge equality
        // ignores direction.
        Assert.True(new HashSet<Prim.Edge> { new(d, a), new(c, b), new(b, a) }.SetEquals(tree));
    }

    [Fact]
    public void PrimLeavesOutWhatIsNotJoinedToTheStart()
    {
        Vertex a = V(0, 0, 0), b = V(1, 0, 0), e = V(0, 0, 2), c = V(9, 0, 0), d = V(9, 0, 1);
        var edges = new List<Prim.Edge> { new(a, b), new(c, d), new(a, e) };

        var tree = Prim.MinimumSpanningTree(edges, a);

        // c and d have an edge only to each other, so the tree from a keeps just ab and ae; an
        // empty edge list gives an empty tree.
        Assert.True(new HashSet<Prim.Edge> { new(a, b), new(a, e) }.SetEquals(tree));
        Assert.Empty(Prim.MinimumSpanningTree(new List<Prim.Edge>(), a));
    }

    static Func<DungeonPathfinder3D.Node, DungeonPathfinder3D.Node, DungeonPathfinder3D.PathCost> Cost(
        HashSet<Vector3Int> blocked, bool stairs) => (from, to) =>
    {
        // A step that changes y counts as stairs, costs 5 and is allowed only when stairs is true;
        // a flat step costs 1; any step into a blocked cell is refused.
        bool isStairs = to.Position.y != from.Position.y;
        return new DungeonPathfinder3D.PathCost
        {
            traversable = !blocked.Contains(to.Position) && (stairs || !isStairs),
            cost = isStairs ? 5 : 1,
            isStairs = isStairs,
        };
    };

    static DungeonPathfinder3D Finder() => new DungeonPathfinder3D(new Vector3Int(8, 3, 8));

    [Fact]
    public void PathTakesTheCheaperDetourAroundABlockedCell()
    {
        Vector3Int start = new(0, 0, 2), end = new(4, 0, 2);
        var walls = new HashSet<Vector3Int> { new(2, 0, 2), new(2, 0, 3) };
        var cost = Cost(walls, false);

        // The shorter detour passes z = 1, where a step costs 5; the longer one passes z = 4.
        var path = Finder().FindPath(start, end, (from, to) =>
        {
            var step = cost(from, to);
            if (to.Position.z < 2) step.cost = 5;
            return step;
        });

        Assert.Equal(start, path.First());
        Assert.Equal(end, path.Last());
        Assert.DoesNotContain(path, walls.Contains);
        // By z = 4 the path is 8 flat steps of cost 1 over 9 cells; the z = 1 detour is 6 steps,
        // but 3 of them enter z = 1 at 5 each, 18 in all.
        Assert.Equal(9, path.Count);
        Assert.Contains(new Vector3Int(2, 0, 4), path);
        Assert.All(path.Zip(path.Skip(1)), s => Assert.Equal(1, Math.Abs(s.First.x - s.Second.x) + Math.Abs(s.First.z - s.Second.z) + Math.Abs(s.First.y - s.Second.y)));
    }

    [Fact]
    public void StairsClaimTheirFourCells()
    {
        // The end is straight above the start, yet the check below allows no one-cell vertical
        // step, so the path must leave, climb a stair and come back.
        Vector3Int start = new(0, 0, 0), end = new(0, 1, 0);

        var path = Finder().FindPath(start, end, Cost(new HashSet<Vector3Int>(), true));

        Assert.Equal(start, path.First());
        Assert.Equal(end, path.Last());
        var stairs = path.Zip(path.Skip(1)).Where(s => s.First.y != s.Second.y).ToList();
        Assert.NotEmpty(stairs);
        var taken = new List<Vector3Int>(path);
        foreach (var (a, b) in stairs)
        {
            Vector3Int step = b - a, hor = new(Math.Sign(step.x), 0, Math.Sign(step.z)), ver = new(0, step.y, 0);
            Assert.True(Math.Abs(step.y) == 1 && (Math.Abs(step.x), Math.Abs(step.z)) is (3, 0) or (0, 3));
            // For a = (0,0,0) and b = (3,1,0): hor = (1,0,0), ver = (0,1,0), and the stair's cells
            // are (1,0,0), (2,0,0), (1,1,0), (2,1,0).
            taken.AddRange(new[] { a + hor, a + hor * 2, a + hor + ver, a + hor * 2 + ver });
        }
        // Path cells and stair cells are all distinct: no cell is taken twice.
        Assert.Equal(taken.Count, taken.Distinct().Count());
    }

    [Fact]
    public void NoPathWhenTheEndIsWalledOff()
    {
        Vector3Int end = new(4, 0, 4);
        // The end's four flat neighbours are walls, and entering from above or below is a stairs
        // step, which this cost function refuses.
        var walls = new HashSet<Vector3Int> { new(3, 0, 4), new(5, 0, 4), new(4, 0, 3), new(4, 0, 5) };

        Assert.Null(Finder().FindPath(new Vector3Int(0, 0, 0), end, Cost(walls, false)));
    }

    [Fact]
    public void RoomsSharingOnlyAFaceDoNotIntersect()
    {
        var a = new Generator3D.Room(Vector3Int.zero, new Vector3Int(3, 3, 3));
        foreach (var axis in new[] { Vector3Int.right, Vector3Int.up, Vector3Int.forward })
        {
            // a spans 0..3 on each axis; touching starts at 3 and only shares a face, overlapping
            // starts at 2 and shares a one-cell slab.
            var touching = new Generator3D.Room(axis * 3, new Vector3Int(2, 2, 2));
            var overlapping = new Generator3D.Room(axis * 2, new Vector3Int(2, 2, 2));
            Assert.False(Generator3D.Room.Intersect(a, touching));
            Assert.False(Generator3D.Room.Intersect(touching, a));
            Assert.True(Generator3D.Room.Intersect(a, overlapping));
            Assert.True(Generator3D.Room.Intersect(overlapping, a));
        }
    }
}
