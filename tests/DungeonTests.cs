/*
 * Builds whole dungeons by setting the random state, loading scene 1 and running its first frame,
 * then reads the generator's private fields by name to check the layout. One test sweeps 100
 * seeds; the others check that a seed repeats its layout, how the room pickers hand out values,
 * what spawns once generation is done, and that nothing spawns when the generator is disabled
 * before any frame.
 */
using System.Collections.Generic;
using System.Linq;
using Graphs;
using Unity.AI.Navigation;
using Unity.Cinemachine;
using UnityEngine;
using Xunit;

public class DungeonTests : GameTest
{
    static List<Generator3D.Room> Rooms => Field<List<Generator3D.Room>>(Generator, "rooms");
    static Dictionary<Generator3D.Room, List<Vector3Int>> FloorCells =>
        Field<Dictionary<Generator3D.Room, List<Vector3Int>>>(Generator, "roomPositions");

    /// <summary>Runs Generator3D.Start, and the rest of the first frame, for the given random state.</summary>
    static void Generate(int state)
    {
        // Set before loading, so the generator's draws during that frame start from this state.
        UnityEngine.Random.InitState(state);
        Engine.LoadScene(1);
        Engine.RunFrame();
    }

    [Fact]
    public void EverySeedBuildsAWholeDungeon()
    {
        var seeds = new HashSet<int>();
        var placed = new HashSet<string>();
        int extra = 0, notInTree = 0;
        for (int state = 0; seeds.Count < 100; state++)
        {
            UnityEngine.Random.InitState(state);
            // Range(0, 100) gives 0..99, so skipping states whose first draw was already seen ends
            // the loop after one state for each of the 100 values.
            if (!seeds.Add(UnityEngine.Random.Range(0, 100))) continue;
            Generate(state);
            Assert.True(Generator.generationDone);
            Assert.Equal(seeds.Last(), Inventory.randomNumber);

            var rooms = Rooms;
            // The first two rooms sit against opposite x edges of the 20-wide grid; the rest lie
            // wholly inside 20 × 5 × 20.
            Assert.Equal(0, rooms[0].bounds.xMin);
            Assert.Equal(20, rooms[1].bounds.xMax);
            foreach (var room in rooms.Skip(2))
            {
                Assert.True(room.bounds.xMin >= 0 && room.bounds.xMax < 20 && room.bounds.yMin >= 0 && room.bounds.yMax < 5
                    && room.bounds.zMin >= 0 && room.bounds.zMax < 20);
                // Widened by one cell in x and z only; since rooms sharing just a face do not
                // intersect, this demands a free cell between rooms horizontally but nothing in y.
                var buffer = new Generator3D.Room(room.bounds.position - new Vector3Int(1, 0, 1), room.bounds.size + new Vector3Int(2, 0, 2));
                Assert.DoesNotContain(rooms, other => other != room && Generator3D.Room.Intersect(other, buffer));
            }

            var edges = Field<Delaunay3D>(Generator, "delaunay").Edges;
            var vertices = edges.SelectMany(e => new[] { e.U, e.V }).Distinct().ToList();
            Assert.Equal(1, Groups(vertices, edges.Select(e => (e.U, e.V))));
            Assert.Equal(rooms.Count, vertices.Count);
            var selected = Field<HashSet<Prim.Edge>>(Generator, "selectedEdges");
            Assert.Equal(1, Groups(vertices, selected.Select(e => (e.U, e.V))));
            // Selected edges beyond the n − 1 a spanning tree needs, and Delaunay edges beyond n −
            // 1, pooled over all seeds for the ratio checked at the end.
            extra += selected.Count - (rooms.Count - 1);
            notInTree += edges.Count - (rooms.Count - 1);

            // Every room reaches the start room through carved cells of the final grid: they make one group.
            var grid = Field<object>(Generator, "grid");
            // Item is the indexer's reflected name, so this reads grid[c]; any value converting to
            // a nonzero int counts as carved. Links go only along +x, +y and +z, so each
            // neighbouring pair appears once.
            var cell = grid.GetType().GetProperty("Item");
            var carved = (from x in Enumerable.Range(0, 20) from y in Enumerable.Range(0, 5) from z in Enumerable.Range(0, 20)
                          select new Vector3Int(x, y, z)).Where(c => System.Convert.ToInt32(cell.GetValue(grid, new object[] { c })) != 0).ToHashSet();
            var links = from c in carved from step in new[] { Vector3Int.right, Vector3Int.up, Vector3Int.forward }
                        where carved.Contains(c + step) select (c, c + step);
            Assert.Equal(1, Groups(carved, links));

            var names = Generator.transform.Cast<Transform>().Select(t => t.name).ToList();
            Assert.Contains("HallFloor(Clone)", names);
            Assert.Contains("HallWall(Clone)", names);
            Assert.Contains("RoomCeiling(Clone)", names);
            Assert.Contains("Doorway(Clone)", names);
            placed.UnionWith(names);
        }
        // Each edge outside the tree is kept 1 time in 8.
        Assert.InRange(extra / (double)notInTree, 0.09, 0.16);
        // The names pooled over all seeds must hold each of these rarer pieces at least once.
        Assert.Superset(new HashSet<string> { "StairsUp(Clone)", "Railing(Clone)", "RailingX(Clone)", "StartDoorway(Clone)", "EndDoorway(Clone)" }, placed);
    }

    [Fact]
    public void TheSameSeedGivesTheSameDungeon()
    {
        string Layout() => string.Join(";", Generator.transform.Cast<Transform>().Select(t => t.name + t.position + t.rotation));
        Generate(5);
        string first = Layout();
        Generate(5);
        Assert.Equal(first, Layout());
        Generate(6);
        Assert.NotEqual(first, Layout());
    }

    [Fact]
    public void RoomPicksComeFromTheNamedRooms()
    {
        Generate(Seed);
        Assert.Equal(Vector3Int.zero, Generator.GetRandomRoomPosition("bossRoom"));

        var walls = Field<Generator3D.TileAssets>(Generator, "assets").startRoomWallPrefabs;
        // Clearing the used set lets the next walls.Count calls hand out every start-room wall
        // once; a further call then gives the first one.
        Field<HashSet<int>>(Generator, "usedIndices").Clear();
        var handedOut = walls.Select(_ => Generator.GetStartRoomWall()).ToList();
        Assert.Equal(walls.OrderBy(w => w.name), handedOut.OrderBy(w => w.name));
        Assert.Same(walls[0], Generator.GetStartRoomWall());
    }

    [Fact]
    public void SpawnPlacesPlayerChestsSkeletonsAndBoss()
    {
        Generate(Seed);
        var rooms = Rooms;
        var player = Player.transform.position;
        // The player stands at its cell's x–z centre, one unit up; subtracting that offset gives
        // the cell back.
        var startCell = Cell(player - new Vector3(0.5f, 1, 0.5f));
        Assert.True(rooms[0].bounds.Contains(startCell));
        Assert.Equal((Vector3)startCell + new Vector3(0.5f, 1, 0.5f), player);
        Assert.Same(GameObject.FindGameObjectWithTag("PlayerHead").transform, Object.FindAnyObjectByType<CinemachineCamera>().Follow);
        Assert.True(Object.FindAnyObjectByType<NavMeshSurface>().built);

        // Each chest maps to the one room whose floor cells hold it; Single fails if none or
        // several do, and five distinct rooms are required.
        var chestRooms = Tagged("Chest").Select(c => FloorCells.Single(pair => pair.Value.Contains(Cell(c.transform.position))).Key);
        Assert.Equal(5, chestRooms.Distinct().Count());
        var skeletons = Tagged("Enemy");
        Assert.Equal(5, skeletons.Length);
        Assert.All(skeletons, s => Assert.Contains(FloorCells.Values, cells => cells.Contains(Cell(s.transform.position))));
        Assert.True(rooms[1].bounds.Contains(Cell(Assert.Single(Tagged("Boss")).transform.position)));
    }

    [Fact]
    public void NothingSpawnsWhenGenerationIsNotDone()
    {
        Engine.LoadScene(1);
        // Disabled before any frame runs, so the two frames pass without generation finishing.
        Generator.enabled = false;
        Frames(2);
        Assert.False(Generator.generationDone);
        Assert.Null(Player);
        Assert.Empty(Tagged("Chest"));
        Assert.Empty(Tagged("Enemy"));
        Assert.Empty(Tagged("Boss"));
        Assert.False(Object.FindAnyObjectByType<NavMeshSurface>().built);
    }
}
