/*
 * Builds a 3D dungeon on a cell grid from one seeded System.Random and instantiates tile prefabs
 * under this object's transform. Start places a fixed 3x2x3 start room on the low-x face and an
 * end room on the high-x face, then scatters random rooms, links room centres through a Delaunay
 * triangulation, keeps a minimum spanning tree plus about one in eight of the other edges, and
 * carves hallways and stairs into the shared Grid3D<CellType> with a cost-driven pathfinder. Later
 * passes read that grid. Hallway cells get floors, ceilings and walls. Each horizontal face of a
 * room cell gets a doorway where a carved path begins or ends, and a wall otherwise. The steps
 * must run in Start's order because each one reads cells written by the ones before it, and
 * afterwards generationDone turns true and the public getters hand out random room cells.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Graphs;
using UnityEngine;
using UnityEngine.AI;

public class Generator3D : MonoBehaviour
{
    [SerializeField] TileAssets assets;
    /// <summary>
    /// Grid size in cells. Start and end placement take the modulo of size.y - 2 and size.z - 3, so
    /// size.y must be at least 3 and size.z at least 4.
    /// </summary>
    [SerializeField] Vector3Int size;
    /// <summary>
    /// Number of placement attempts, not a guaranteed count: a rejected attempt is not retried.
    /// </summary>
    [SerializeField] int roomCount;
    /// <summary>
    /// Inclusive upper limits per axis for random room sizes. Height is drawn from 2 upward, so
    /// roomMaxSize.y must be at least 2.
    /// </summary>
    [SerializeField] Vector3Int roomMaxSize;
    [SerializeField] GameObject cubePrefab;
    [SerializeField] Material redMaterial;
    [SerializeField] Material blueMaterial;
    [SerializeField] Material greenMaterial;
    [SerializeField] Material yellowMaterial;
    /// <summary>
    /// Objects recorded per room: floor tiles of normal rooms, plus the normal doorways and walls
    /// that CheckAndPlaceDoorway instantiates directly. Anything spawned through PlacePrefab,
    /// including start and end doorways, ceilings and hallway tiles, is not listed here.
    /// </summary>
    public Dictionary<Room, List<GameObject>> roomObjects = new Dictionary<Room, List<GameObject>>();

    [Serializable]
    public class TileAssets
    {
        public GameObject floorPrefab;
        public List<GameObject> roomCeilingPrefabs;
        public List<GameObject> hallCeilingPrefabs;
        public GameObject endRoomDoorwayPrefab; // endroom deur, plafond en muur
        public List<GameObject> wallPrefabs;
        public List<GameObject> startRoomWallPrefabs;
        public List<GameObject> hallWallPrefabs;
        public GameObject cornerWallPrefab;
        public GameObject doorwayPrefab;
        public GameObject startDoorwayPrefab; // startroom deur, plafond en muur
        public GameObject stairsUpPrefab;
        public List<GameObject> startRoomFloors;
        public GameObject endRoomFloor;
        public List<GameObject> normalRoomFloors;
        public GameObject railingPrefab;
        public GameObject railingPrefabX;
    }

    public class Room
    {
        /// <summary>
        /// position is the minimum corner. The box spans position to position + size, with the
        /// upper end exclusive.
        /// </summary>
        public BoundsInt bounds;
        public Room(Vector3Int location, Vector3Int size, Enum RoomType = null)
        {
            bounds = new BoundsInt(location, size);
        }
        /// <summary>
        /// Half-open box overlap test on all three axes, so boxes that only share a face do not
        /// intersect. Example: a at x=0 with size 3 covers [0,3); b at x=3 gives 0+3 &lt;= 3, so
        /// the result is false.
        /// </summary>
        public static bool Intersect(Room a, Room b)
        {
            return !((a.bounds.position.x >= (b.bounds.position.x + b.bounds.size.x)) || ((a.bounds.position.x + a.bounds.size.x) <= b.bounds.position.x)
                || (a.bounds.position.y >= (b.bounds.position.y + b.bounds.size.y)) || ((a.bounds.position.y + a.bounds.size.y) <= b.bounds.position.y)
                || (a.bounds.position.z >= (b.bounds.position.z + b.bounds.size.z)) || ((a.bounds.position.z + a.bounds.size.z) <= b.bounds.position.z));
        }
    }

    /// <summary>
    /// The single generator for every layout choice. Extra or skipped draws anywhere shift all
    /// later choices for the same seed.
    /// </summary>
    System.Random random;
    /// <summary>
    /// Role of every cell. Each generation step writes it and later steps read it, so it is the
    /// state that ties the steps together.
    /// </summary>
    Grid3D<CellType> grid;
    List<Room> rooms;
    Delaunay3D delaunay;
    HashSet<Prim.Edge> selectedEdges;
    /// <summary>
    /// Maps the first hallway cell newly carved by a path to the last one. CheckAndPlaceDoorway
    /// puts doorways next to cells found as either a key or a value.
    /// </summary>
    Dictionary<Vector3Int, Vector3Int> pathStartEnd = new Dictionary<Vector3Int, Vector3Int>();
    /// <summary>
    /// All 18 cells of the start room at every height, not only its floor.
    /// </summary>
    List<Vector3Int> startRoomPositions = new List<Vector3Int>();
    List<Vector3Int> endRoomPositions = new List<Vector3Int>();
    /// <summary>
    /// Only floor cells (bottom layer with nothing below) of randomly placed rooms. Start and end
    /// rooms never get a key here.
    /// </summary>
    Dictionary<Room, List<Vector3Int>> roomPositions = new Dictionary<Room, List<Vector3Int>>();
    /// <summary>
    /// Indices of startRoomWallPrefabs already handed out by GetStartRoomWall. Start clears it.
    /// </summary>
    private HashSet<int> usedIndices = new HashSet<int>();
    /// <summary>
    /// Set to the start room's bottom y during placement, so CheckAndPlaceDoorway can single out
    /// that room's bottom-layer walls.
    /// </summary>
    private int lowestYStartRoom = 1000;
    private enum CellType
    {
        None,
        Room,
        Hallway,
        Stairs,
        startRoom,
        endRoom
    }

    private enum RoomType
    {
        Start,
        End
    }

    int randomNumber;
    /// <summary>
    /// Set only at the end of PlaceDoorways, so other components can wait on it.
    /// </summary>
    public bool generationDone;
    [SerializeField]
    PlayerInventory playerInventory;

    void Start()
    {
        usedIndices.Clear();
        generationDone = false;
        // Seed in 0..99. It is logged and copied to playerInventory before any generation draw.
        randomNumber = UnityEngine.Random.Range(0,100);
        Debug.Log(randomNumber);
        playerInventory.randomNumber = randomNumber;
        random = new System.Random(randomNumber);
        
        grid = new Grid3D<CellType>(size, Vector3Int.zero);
        rooms = new List<Room>();
        roomPositions.Clear();
        roomObjects.Clear();
        
        // The start and end rooms go first so that PlaceRooms' buffer test keeps random rooms away
        // from them. Every later step reads the grid cells written before it.
        PlaceStartAndEndRooms();
        PlaceRooms();
        Triangulate();
        CreateHallways();
        PathfindHallways();
        
        // Hallway tiles are placed only after all paths exist, so hallway walls see the final
        // hallway and stair layout.
        PlaceHallways();
        PlaceDoorways();
    }

    void PlaceRooms()
    {
        // Each attempt draws six numbers (location, then size) whether or not the room is kept.
        for (int i = 0; i < roomCount; i++)
        {
            
            Vector3Int location = new Vector3Int(
                random.Next(0, size.x),
                random.Next(0, size.y),
                random.Next(0, size.z)
            );

            // Width and depth range from 1 to the max, and height from 2 to the max, because
            // Next's upper bound is exclusive.
            Vector3Int roomSize = new Vector3Int(
                random.Next(1, roomMaxSize.x + 1),
                random.Next(2, roomMaxSize.y + 1),
                random.Next(1, roomMaxSize.z + 1)
            );
            
            bool add = true;
            Room newRoom = new Room(location, roomSize);
            // Increase space between rooms by expanding the bounds of the new room
            Room buffer = new Room(location + new Vector3Int(-1, 0, -1), roomSize + new Vector3Int(2, 0, 2));

            foreach (var room in rooms)
            {
                // The buffer is one cell wider on each x and z side, and the test is half-open, so
                // an accepted room keeps at least one empty column from every earlier room.
                // Example: an existing room covers x [0,3); a new room at x=3 has a buffer from
                // x=2 and is rejected, while one at x=4 has a buffer from x=3 and is kept. Rooms
                // can still touch vertically because y is not expanded.
                if (Room.Intersect(room, buffer))
                {
                    add = false;
                    break;
                }
            }

            
            // verwijder kamers die buiten de grid vallen
            if (newRoom.bounds.xMin < 0 || newRoom.bounds.xMax >= size.x
                || newRoom.bounds.yMin < 0 || newRoom.bounds.yMax >= size.y
                || newRoom.bounds.zMin < 0 || newRoom.bounds.zMax >= size.z)
            {
                // xMax is the exclusive end, so a room ending exactly at the grid edge is
                // rejected. With size.x=10, x=7 and width 3 give xMax=10 and are rejected; x=6
                // gives xMax 9 and is kept, which leaves cell 9 free.
                add = false;
            }

            if (add)
            {
                rooms.Add(newRoom);
                List<Vector3Int> newList = new List<Vector3Int>();
                roomPositions.Add(newRoom, newList);
                roomObjects.Add(newRoom, new List<GameObject>());

                // The room's floors go into roomPositions and roomObjects here, before its cells
                // are marked Room. Floor and ceiling checks look only at cells outside the room,
                // so the order does not change them.
                PlaceTile(newRoom.bounds.position, CellType.Room, grid, newRoom.bounds.size, newRoom);

                foreach (var pos in newRoom.bounds.allPositionsWithin)
                {
                    grid[pos] = CellType.Room;
                }
            }
        }
    }
    
    void PlaceStartAndEndRooms()
    {
        // Start and end rooms share one fixed footprint of 3 by 3 cells and 2 high.
        Vector3Int startRoomSize = new Vector3Int(3, 2, 3);
        Vector3Int endRoomSize = startRoomSize;

        // The start room sits at x=0. Its y lies in 0..size.y-2, so both layers fit, and its z
        // lies in 0..size.z-4.
        Vector3Int startLocation = new Vector3Int(0, random.Next(0, size.y - startRoomSize.y + 1), random.Next(0, size.z - startRoomSize.z));
        // The end room's x = size.x - 3 makes it end exactly on the far x edge.
        Vector3Int endLocation = new Vector3Int(size.x - endRoomSize.x, random.Next(0, size.y - endRoomSize.y + 2), random.Next(0, size.z - endRoomSize.z));
        // Shifting by half the grid and wrapping keeps y in 0..size.y-3. Example: size.y=6 turns a
        // raw 0..5 into 3..8, and modulo 4 gives 0..3.
        endLocation.y = (endLocation.y + size.y / 2) % (size.y - endRoomSize.y);
        endLocation.z = (endLocation.z + size.z / 2) % (size.z - endRoomSize.z);

        Room startRoom = new Room(startLocation, startRoomSize, RoomType.Start);
        Room endRoom = new Room(endLocation, endRoomSize, RoomType.End);

        // Called from Start, the list is still empty at this point. Random rooms added later avoid
        // these two through the buffer test in PlaceRooms.
        rooms.RemoveAll(r => Room.Intersect(r, startRoom) || Room.Intersect(r, endRoom));

        rooms.Add(startRoom);
        rooms.Add(endRoom);

        roomObjects.Add(startRoom, new List<GameObject>());
        roomObjects.Add(endRoom, new List<GameObject>());
        
        // No Room is passed, so these rooms' floors use PlacePrefab and never enter roomPositions.
        PlaceTile(startRoom.bounds.position, CellType.startRoom, grid, startRoom.bounds.size);
        PlaceTile(endRoom.bounds.position, CellType.endRoom, grid, endRoom.bounds.size);

        // Markeer de begin en eind kamers in het grid
        foreach (var pos in startRoom.bounds.allPositionsWithin)
        {
            startRoomPositions.Add(pos);
            // The minimum over all cells equals startLocation.y, the bottom layer of the start
            // room.
            if (pos.y < lowestYStartRoom)
            {
                lowestYStartRoom = pos.y;
            }
            grid[pos] = CellType.startRoom;
        }

        foreach (var pos in endRoom.bounds.allPositionsWithin)
        {
            endRoomPositions.Add(pos);
            grid[pos] = CellType.endRoom;
        }
    }

    void Triangulate()
    {
        List<Vertex> vertices = new List<Vertex>();

        foreach (var room in rooms)
        {
            // Each room becomes one point at its box centre. The Vertex keeps the Room so edges
            // can be traced back to rooms later.
            vertices.Add(new Vertex<Room>((Vector3)room.bounds.position + ((Vector3)room.bounds.size) / 2, room));
        }

        delaunay = Delaunay3D.Triangulate(vertices);
    }

    void CreateHallways()
    {
        List<Prim.Edge> edges = new List<Prim.Edge>();

        foreach (var edge in delaunay.Edges)
        {
            edges.Add(new Prim.Edge(edge.U, edge.V));
        }

        // edges[0] requires the triangulation to yield at least one edge, which takes at least two
        // rooms.
        List<Prim.Edge> minimumSpanningTree = Prim.MinimumSpanningTree(edges, edges[0].U);

        selectedEdges = new HashSet<Prim.Edge>(minimumSpanningTree);
        var remainingEdges = new HashSet<Prim.Edge>(edges);
        remainingEdges.ExceptWith(selectedEdges);

        foreach (var edge in remainingEdges)
        {
            // Each edge outside the spanning tree is kept with probability 0.125. This adds loops
            // on top of the tree, which already links every room.
            if (random.NextDouble() < 0.125)
            {
                selectedEdges.Add(edge);
            }
        }
    }

    void PathfindHallways()
    {
        DungeonPathfinder3D pathfinder = new DungeonPathfinder3D(size);

        foreach (var edge in selectedEdges)
        {
            var startRoom = (edge.U as Vertex<Room>).Item;
            var endRoom = (edge.V as Vertex<Room>).Item;

            Vector3 startPosf = startRoom.bounds.center;
            Vector3 endPosf = endRoom.bounds.center;
            
            // The integer centre, one layer lower. For rooms 2 or 3 high this is the bottom layer.
            // Example: y=2 with height 2 gives centre 3 and then 2.
            var startPos = new Vector3Int((int)startPosf.x, (int)startPosf.y-1, (int)startPosf.z);
            var endPos = new Vector3Int((int)endPosf.x, (int)endPosf.y-1, (int)endPosf.z);

            // Per-step cost rule for the pathfinder. Paths that return early leave traversable
            // unset; only accepted moves set it to true.
            var path = pathfinder.FindPath(startPos, endPos, (DungeonPathfinder3D.Node a, DungeonPathfinder3D.Node b) =>
            {
                var pathCost = new DungeonPathfinder3D.PathCost();
                var delta = b.Position - a.Position;

                if (delta.y == 0)
                {
                    // The base cost for a flat move is the straight distance from the target cell
                    // to the path end. The type penalties are added on top.
                    pathCost.cost = Vector3Int.Distance(b.Position, endPos);

                    // Avoid stairs
                    if (grid[b.Position] == CellType.Stairs)
                    {
                        return pathCost;
                    }
                    else if (grid[b.Position] == CellType.Room)
                    {
                        // Rooms cost +5 and empty cells +1. Existing hallway, start-room and
                        // end-room cells add nothing, so paths tend to reuse hallways.
                        pathCost.cost += 5; // Penalty for rooms
                    }
                    else if (grid[b.Position] == CellType.None)
                    {
                        pathCost.cost += 1;
                    }

                    pathCost.traversable = true;
                }
                else
                {
                    // Staircase connect
                    if ((grid[a.Position] != CellType.None && grid[a.Position] != CellType.Hallway) ||
                        (grid[b.Position] != CellType.None && grid[b.Position] != CellType.Hallway))
                    {
                        return pathCost;
                    }

                    // A level change is allowed only between empty or hallway cells. It costs at
                    // least 100 so that flat routes are preferred.
                    pathCost.cost = 100 + Vector3Int.Distance(b.Position, endPos);

                    // The horizontal direction of the climb is reduced to unit steps on each axis.
                    // Example: a climb moving along +z gives horizontalOffset (0,0,1).
                    int xDir = Mathf.Clamp(delta.x, -1, 1);
                    int zDir = Mathf.Clamp(delta.z, -1, 1);
                    Vector3Int verticalOffset = new Vector3Int(0, delta.y, 0);
                    Vector3Int horizontalOffset = new Vector3Int(xDir, 0, zDir);

                    if (!grid.InBounds(a.Position + verticalOffset)
                        || !grid.InBounds(a.Position + horizontalOffset)
                        || !grid.InBounds(a.Position + verticalOffset + horizontalOffset))
                    {
                        return pathCost;
                    }

                    // A stair needs four empty cells: one and two steps ahead, on both the start
                    // level and the new level.
                    if (grid[a.Position + horizontalOffset] != CellType.None
                        || grid[a.Position + horizontalOffset * 2] != CellType.None
                        || grid[a.Position + verticalOffset + horizontalOffset] != CellType.None
                        || grid[a.Position + verticalOffset + horizontalOffset * 2] != CellType.None)
                    {
                        return pathCost;
                    }
                    
                    pathCost.traversable = true;
                    pathCost.isStairs = true;
                }

                return pathCost;
            });

            if (path != null)
            {
                Vector3Int startPos1 = Vector3Int.zero;
                Vector3Int endPos1 = Vector3Int.zero;
                bool pathSet = false;

                for (int i = 0; i < path.Count; ++i)
                {
                    var current = path[i];

                    // Only empty cells become Hallway. The first and last of them mark where this
                    // path leaves and enters existing structure.
                    if (grid[current] == CellType.None)
                    {
                        grid[current] = CellType.Hallway;

                        if (!pathSet)
                        {
                            startPos1 = current;
                            pathSet = true;
                        }
                        endPos1 = current;
                    }

                    if (i > 0)
                    {
                        var prev = path[i - 1];

                        var delta = current - prev;

                        // A level change becomes a stair occupying the same four cells that the
                        // cost rule checked.
                        if (delta.y != 0)
                        {
                            int xDir = Mathf.Clamp(delta.x, -1, 1);
                            int zDir = Mathf.Clamp(delta.z, -1, 1);
                            Vector3Int verticalOffset = new Vector3Int(0, delta.y, 0);
                            Vector3Int horizontalOffset = new Vector3Int(xDir, 0, zDir);

                            // All four cells are marked before any PlaceStairTile call, so each
                            // stair cell sees its neighbours as occupied and no wall is placed
                            // between them. Hallways carved by later paths are not yet in the grid
                            // at this point.
                            grid[prev + horizontalOffset] = CellType.Stairs;
                            grid[prev + horizontalOffset * 2] = CellType.Stairs;
                            grid[prev + verticalOffset + horizontalOffset] = CellType.Stairs;
                            grid[prev + verticalOffset + horizontalOffset * 2] = CellType.Stairs;
                            
                            var positions = new Vector3Int[]
                            {
                                prev + horizontalOffset,
                                prev + horizontalOffset * 2,
                                prev + verticalOffset + horizontalOffset,
                                prev + verticalOffset + horizontalOffset * 2
                            };

                            // The expression reduces to 3*horizontalOffset + verticalOffset. For
                            // h=(0,0,1) and v=(0,1,0) the look direction is (0,1,3), with yaw 0.
                            Quaternion rotation = Quaternion.LookRotation(prev + horizontalOffset * 2 - prev + verticalOffset + horizontalOffset);
                            int verticalDirection = delta.y;
                            // Climbing turns the yaw by 180, and pitch is dropped. In the example
                            // above a climb ends at yaw 180, which PlaceStairTile treats as not
                            // rotated.
                            float additionalRotation = verticalDirection > 0 ? 180f : 0f;
                            Quaternion adjustedRotation = Quaternion.Euler(0, rotation.eulerAngles.y + additionalRotation, rotation.eulerAngles.z);
                            // Halfway between the two path cells, shifted to the cell centre in x
                            // and z.
                            Vector3 midpoint = (Vector3)(current + prev) / 2 + new Vector3(0.5f, 0, 0.5f);
                            
                            foreach (var position in positions)
                            {
                                grid[position] = CellType.Stairs;
                                PlaceStairTile(position, adjustedRotation);
                            }

                            PlacePrefab(assets.stairsUpPrefab, midpoint, adjustedRotation);
                        }

                        if (pathSet)
                        {
                            // Rewritten on each step, so the last write holds this path's first
                            // and last newly carved cells. A path that carved nothing adds no
                            // entry.
                            pathStartEnd[startPos1] = endPos1;
                        }
                        // Editor-only debug trace of each path segment, kept for 100 seconds.
                        Debug.DrawLine(prev + new Vector3(0.5f, 0.5f, 0.5f), current + new Vector3(0.5f, 0.5f, 0.5f), Color.blue, 100);
                    }
                }
            }
        }
    }

    void PlaceCube(Vector3Int location, Vector3Int size, Material material)
    {
        GameObject go = Instantiate(cubePrefab, location, Quaternion.identity);
        go.GetComponent<Transform>().localScale = size;
        go.GetComponent<MeshRenderer>().material = material;
    }

    void PlaceHallways()
    {
        // Full scan over the grid. Each hallway cell is tiled as a 1x1x1 block.
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    Vector3Int pos = new Vector3Int(x, y, z);
                    if (grid[pos] == CellType.Hallway)
                    {
                        PlaceTile(pos, CellType.Hallway, grid);
                    }
                }
            }
        }
    }
    void PlaceTile(Vector3Int position, CellType cellType, Grid3D<CellType> grid, Vector3Int size = default, Room room = null)
    {
        // Vector3Int's default is zero, so leaving size out means a single cell.
        if (size == default)
        {
            size = Vector3Int.one;
        }

        // grid was created with a zero offset, so gridPos equals position. Grid coordinates are
        // used for neighbour lookups and position for world placement.
        Vector3Int gridPos = position - grid.Offset;
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    Vector3Int currentGridPos = gridPos + new Vector3Int(x, y, z);
                    Vector3Int currentPosition = position + new Vector3Int(x, y, z);
        
                    // A neighbour counts as present when it is inside the grid and not None. Cells
                    // outside the grid count as absent.
                    bool hasNorth = grid.InBounds(currentGridPos + Vector3Int.forward) && grid[currentGridPos + Vector3Int.forward] != CellType.None;
                    bool hasSouth = grid.InBounds(currentGridPos + Vector3Int.back) && grid[currentGridPos + Vector3Int.back] != CellType.None;
                    bool hasEast = grid.InBounds(currentGridPos + Vector3Int.right) && grid[currentGridPos + Vector3Int.right] != CellType.None;
                    bool hasWest = grid.InBounds(currentGridPos + Vector3Int.left) && grid[currentGridPos + Vector3Int.left] != CellType.None;
                    bool hasUp = grid.InBounds(currentGridPos + Vector3Int.up) && grid[currentGridPos + Vector3Int.up] != CellType.None;
                    bool hasDown = grid.InBounds(currentGridPos + Vector3Int.down) && grid[currentGridPos + Vector3Int.down] != CellType.None;
                    bool isBottom = y == 0;
                    bool isTop = y == size.y - 1;
                    bool isSide = x == 0 || x == size.x - 1;
                    bool isForwardBack = z == 0 || z == size.z - 1;

                    // This reads as (bottom with nothing below) or hallway: hallway cells always
                    // get a floor, while a room layer resting on another structure gets none.
                    if (isBottom && !hasDown || cellType == CellType.Hallway)
                    {
                        GameObject floorPrefab = GetFloorPrefab(cellType);
                        if (cellType == CellType.Room)
                        {
                            // Only normal rooms record floor cells and floor objects. Those cells
                            // are what the random position getters draw from.
                            roomPositions[room].Add(currentPosition);
                            roomObjects[room].Add(Instantiate(floorPrefab, currentPosition, Quaternion.identity, transform));
                        }
                        else
                        {
                            PlacePrefab(floorPrefab, currentPosition, Quaternion.identity);
                        }
                    }

                    // A ceiling goes one cell above the top layer unless another structure sits
                    // directly above.
                    if (isTop && !hasUp)
                    {
                        if (cellType == CellType.Hallway)
                        {
                            PlacePrefab(getRandomObject(assets.hallCeilingPrefabs), currentPosition + Vector3Int.up, Quaternion.identity);
                        }
                        else
                        {
                            PlacePrefab(getRandomObject(assets.roomCeilingPrefabs), currentPosition + Vector3Int.up, Quaternion.identity);
                        }
                    }

                    // Select wall prefab
                    GameObject wallPrefab = getRandomObject(assets.wallPrefabs);
                    // The wallPrefabs draw above happens for every cell, even where no wall
                    // follows, and it advances the shared generator.
                    if ((isSide || isForwardBack))
                    {
                        if (cellType == CellType.Hallway)
                        {
                            wallPrefab = getRandomObject(assets.hallWallPrefabs);
                        }

                        switch (cellType)
                        {
                            // Room, start and end cells get no walls here. CheckAndPlaceDoorway
                            // later gives them a wall or a doorway on each face.
                            case CellType.Room:
                                break;
                            case CellType.startRoom:
                                break;
                            case CellType.endRoom:
                                break;
                            default:
                                    // Place walls based on adjacency
                                    bool shouldPlaceNorth = (z == size.z - 1 && !hasNorth);
                                    bool shouldPlaceSouth = (z == 0 && !hasSouth);
                                    bool shouldPlaceEast = (x == size.x - 1 && !hasEast);
                                    bool shouldPlaceWest = (x == 0 && !hasWest);

                                    Vector3 wallPosition = new Vector3(currentPosition.x + 0.5f, currentPosition.y, currentPosition.z + 0.5f);
                                    
                                    // The rotation picks the face: 0 for +z (north), 180 for -z,
                                    // 90 for +x, 270 for -x. All four share the cell-centre
                                    // position.
                                    if (shouldPlaceNorth)
                                        PlacePrefab(wallPrefab, wallPosition, Quaternion.identity);

                                    if (shouldPlaceSouth)
                                        PlacePrefab(wallPrefab, wallPosition, Quaternion.Euler(0, 180, 0));

                                    if (shouldPlaceEast)
                                        PlacePrefab(wallPrefab, wallPosition, Quaternion.Euler(0, 90, 0));

                                    if (shouldPlaceWest)
                                        PlacePrefab(wallPrefab, wallPosition, Quaternion.Euler(0, 270, 0));
                                break;
                        }
                    }
                }
            }
        }
    }

    void PlaceDoorways()
    {
        for (int x = 0; x < size.x; x++)
        {
            for (int y = 0; y < size.y; y++)
            {
                for (int z = 0; z < size.z; z++)
                {
                    Vector3Int currentGridPos = new Vector3Int(x, y, z);

                    // Every room kind is visited. Each of its cells checks the four horizontal
                    // faces; up and down are not checked.
                    if ((grid.InBounds(currentGridPos) && grid[currentGridPos] == CellType.Room) || grid[currentGridPos] == CellType.startRoom || grid[currentGridPos] == CellType.endRoom)
                    {
                        
                        CheckAndPlaceDoorway(currentGridPos, Vector3Int.forward, Quaternion.identity);
                        CheckAndPlaceDoorway(currentGridPos, Vector3Int.back, Quaternion.Euler(0, 180, 0));
                        CheckAndPlaceDoorway(currentGridPos, Vector3Int.right, Quaternion.Euler(0, 90, 0));
                        CheckAndPlaceDoorway(currentGridPos, Vector3Int.left, Quaternion.Euler(0, 270, 0));
                    }
                }
            }
        }
        // Runs last in Start, so this flag means all tiles have been instantiated.
        generationDone = true;
    }

    void CheckAndPlaceDoorway(Vector3Int currentGridPos, Vector3Int direction, Quaternion rotation)
    {
        // The neighbour across the face being decided. Only horizontal directions reach this
        // method, so y stays in range.
        Vector3Int checkPos = currentGridPos + direction;
        
        bool isOutOfBounds = false;

        // Check if the check position is out of bounds
        if (checkPos.x < 0 || checkPos.x >= size.x || checkPos.z < 0 || checkPos.z >= size.z)
        {
            // Position out of bounds, adjust checkPos for valid placement
            isOutOfBounds = true;
            checkPos.x = Mathf.Clamp(checkPos.x, 0, size.x - 1);
            checkPos.z = Mathf.Clamp(checkPos.z, 0, size.z - 1);
        }

        // Inside the grid the face gets a doorway, a wall or nothing, depending on the neighbour.
        // Neighbours that are room cells of any kind get nothing, so only the room's outer faces
        // are closed.
        if (grid.InBounds(checkPos) && !isOutOfBounds)
        {
            // Calculate doorway position based on current cell and checkPos
            Vector3 doorwayPosition = currentGridPos + new Vector3(0.5f, 0, 0.5f);
            doorwayPosition += (Vector3)direction * 0.5f; // offset based on direction

            // Check for hallway passage or different room types
            if ((grid[checkPos] == CellType.Hallway && pathStartEnd.ContainsKey(checkPos)) || 
                (pathStartEnd.ContainsValue(checkPos) && grid[checkPos] == CellType.Hallway))
            {
                // The end room takes its own doorway piece. The else-if below excludes it, so
                // exactly one piece is placed.
                if (grid[currentGridPos] == CellType.endRoom)
                {
                    PlacePrefab(assets.endRoomDoorwayPrefab, doorwayPosition, rotation);
                }
                if (grid[currentGridPos] == CellType.startRoom)
                {
                    PlacePrefab(assets.startDoorwayPrefab, doorwayPosition, rotation);
                }
                else if (grid[currentGridPos] != CellType.startRoom && grid[currentGridPos] != CellType.endRoom)
                {
                    // Find returns the first room whose bounds contain the cell.
                    // BoundsInt.Contains is half-open and placed rooms do not overlap, so this is
                    // the owning room.
                    roomObjects[rooms.Find(x=>x.bounds.Contains(currentGridPos))].Add(
                        Instantiate(assets.doorwayPrefab, doorwayPosition, rotation, transform));
                }
            }
            else
            {
                // In this branch a hallway neighbour is neither a path start nor a path end, so a
                // hallway that only runs past the room is closed off by a wall.
                if (grid[checkPos] == CellType.Hallway && (!pathStartEnd.ContainsKey(checkPos) || !pathStartEnd.ContainsValue(checkPos)))
                {
                    roomObjects[rooms.Find(x=>x.bounds.Contains(currentGridPos))].Add(
                        Instantiate(
                            getRandomObject(assets.wallPrefabs),
                            doorwayPosition, rotation, transform
                        )
                    );
                }
                // Empty cells and stairs are walled. A stair never opens directly into a room.
                if (grid[checkPos] == CellType.None || grid[checkPos] == CellType.Stairs)
                {
                    // Only the start room's bottom layer uses the distinct start-room wall set.
                    // Its upper layer uses the normal walls.
                    if (grid[currentGridPos] == CellType.startRoom && currentGridPos.y == lowestYStartRoom)
                    {
                        roomObjects[rooms.Find(x=>x.bounds.Contains(currentGridPos))].Add(
                            Instantiate(
                                GetStartRoomWall(),
                                doorwayPosition, rotation, transform
                            )
                        );
                    }
                    else
                    {
                        roomObjects[rooms.Find(x=>x.bounds.Contains(currentGridPos))].Add(
                            Instantiate(
                                getRandomObject(assets.wallPrefabs),
                                doorwayPosition, rotation, transform
                            )
                        );
                    }
                }
            }
        }
        else if(isOutOfBounds)
        {
            // A face on the grid's x or z edge always gets a normal wall. This applies to the
            // start room at x=0 and the end room at the far edge.
            Vector3 doorwayPosition = currentGridPos + new Vector3(0.5f, 0, 0.5f);
            doorwayPosition += (Vector3)direction * 0.5f; // offset based on direction
            roomObjects[rooms.Find(x=>x.bounds.Contains(currentGridPos))].Add(
                Instantiate(
                    getRandomObject(assets.wallPrefabs),
                    doorwayPosition, rotation, transform
                )
            );
            isOutOfBounds = false;
        }
    }

    public GameObject GetStartRoomWall()
    {
        // Hands out each index once in random order; once all are used, every later call returns
        // index 0. Example: with 3 prefabs, calls 1 to 3 return each one once and call 4 returns
        // [0]. An empty list throws here.
        if (usedIndices.Count >= assets.startRoomWallPrefabs.Count)
        {
            return assets.startRoomWallPrefabs[0];
        }

        int index;
        // Redraws until an unused index appears. This always ends, because the check above
        // guarantees a free index.
        do
        {
            index = random.Next(assets.startRoomWallPrefabs.Count);
        } while (usedIndices.Contains(index));

        usedIndices.Add(index);
        return assets.startRoomWallPrefabs[index];
    }

    /// <summary>
    /// Uniform pick from the list. An empty list throws, because Next(0,0) returns 0.
    /// </summary>
    GameObject getRandomObject(List<GameObject> objects)
    {
        return objects[random.Next(0, objects.Count)];
    }
    
    /// <summary>
    /// Start floors and normal room floors are random picks. The end room always uses the same
    /// floor, and hallways and other cell types use floorPrefab.
    /// </summary>
    GameObject GetFloorPrefab(CellType cellType)
    {
        switch (cellType)
        {
            case CellType.startRoom:
                return getRandomObject(assets.startRoomFloors);
            case CellType.endRoom:
                return assets.endRoomFloor;
            case CellType.Room:
                return getRandomObject(assets.normalRoomFloors);
            case CellType.Hallway:
                return assets.floorPrefab;
            default:
                return assets.floorPrefab;
        }
    }
    
    /// <summary>
    /// For each pair of missing neighbours around a corner, places cornerWallPrefab with the
    /// rotation for that corner.
    /// </summary>
    void PlaceCorners(Vector3Int position, bool hasNorth, bool hasSouth, bool hasEast, bool hasWest)
    {
        // Northeast corner
        if (!hasNorth && !hasEast)
        {
            position += new Vector3Int(1, 0, 1);
            PlacePrefab(assets.cornerWallPrefab, position, Quaternion.Euler(0, 90, 0));
        }
        // Northwest corner
        if (!hasNorth && !hasWest)
        {
            position += new Vector3Int(0, 0, 1);
            PlacePrefab(assets.cornerWallPrefab, position, Quaternion.identity);
        }
        // Southeast corner
        if (!hasSouth && !hasEast)
        {
            position += new Vector3Int(1, 0, 0);
            PlacePrefab(assets.cornerWallPrefab, position, Quaternion.Euler(0, 180, 0));
        }
        // Southwest corner
        if (!hasSouth && !hasWest)
        {
            PlacePrefab(assets.cornerWallPrefab, position, Quaternion.Euler(0, 270, 0));
        }
    }
    
    /// <summary>
    /// Euler angles read back from a quaternion are slightly off, for example 89.99998, so exact
    /// comparison would miss them.
    /// </summary>
    bool AlmostEqual(float a, float b, float tolerance = 0.01f)
    {
        return Mathf.Abs(a - b) < tolerance;
    }

    

    /// <summary>
    /// A null prefab is skipped. Instances are parented to this transform but not recorded in
    /// roomObjects.
    /// </summary>
    void PlacePrefab(GameObject prefab, Vector3 position, Quaternion rotation)
    {
        if (prefab != null)
        {
            Instantiate(prefab, position, rotation, transform);
        }
    }

    void PlaceStairTile(Vector3Int position, Quaternion rotation)
    {
        bool rotated = false;
        // A yaw near 90 or 270 means the stair runs along x, and near 0 or 180 along z. Example:
        // h=(1,0,0) gives yaw 90, or 270 when climbing; both count as rotated.
        if (AlmostEqual(rotation.eulerAngles.y, 90f) || AlmostEqual(rotation.eulerAngles.y, 270f))
        {
            rotated = true;
        }
        
        bool hasNorth = grid.InBounds(position + Vector3Int.forward) && grid[position + Vector3Int.forward] != CellType.None;
        bool hasSouth = grid.InBounds(position + Vector3Int.back) && grid[position + Vector3Int.back] != CellType.None;
        bool hasEast = grid.InBounds(position + Vector3Int.right) && grid[position + Vector3Int.right] != CellType.None;
        bool hasWest = grid.InBounds(position + Vector3Int.left) && grid[position + Vector3Int.left] != CellType.None;
        bool hasUp = grid.InBounds(position + Vector3Int.up) && grid[position + Vector3Int.up] != CellType.None;
        bool hasDown = grid.InBounds(position + Vector3Int.down) && grid[position + Vector3Int.down] != CellType.None;
        
        // Railings are only wanted where a hallway cell lies beside the stair. Below, they are
        // placed only on the long sides, which depend on the stair's direction.
        bool canPlaceRailingYm = hasNorth && grid[position + Vector3Int.forward] == CellType.Hallway; 
        bool canPlaceRailingYp = hasSouth && grid[position + Vector3Int.back] == CellType.Hallway;
        bool canPlaceRailingXm = hasEast && grid[position + Vector3Int.right] == CellType.Hallway;
        bool canPlaceRailingXp = hasWest && grid[position + Vector3Int.left] == CellType.Hallway;

        // Grid cells hold their state at the moment the stair is placed. The four stair cells are
        // occupied, so only the outer faces receive ceilings, floors or walls.
        if (!hasUp)
        {
            if (rotated)
            {
                PlacePrefab(getRandomObject(assets.roomCeilingPrefabs), position + Vector3Int.up, Quaternion.identity); 
            }
            else
            {
                PlacePrefab(getRandomObject(assets.roomCeilingPrefabs), position + Vector3Int.up, Quaternion.identity);
            }
        }

        if (!hasDown)
        {
            PlacePrefab(assets.floorPrefab, position, Quaternion.identity);
        }

        Vector3 wallPosition = new Vector3(position.x + 0.5f, position.y, position.z + 0.5f);

        // Walls go on every side with no neighbour, using hallway wall prefabs and the same face
        // rotations as PlaceTile.
        if (!hasNorth)
        {
            PlacePrefab(getRandomObject(assets.hallWallPrefabs), wallPosition, Quaternion.identity);
        }
        if (!hasSouth)
        {
            PlacePrefab(getRandomObject(assets.hallWallPrefabs), wallPosition, Quaternion.Euler(0, 180, 0));
        }
        if (!hasEast)
        {
            PlacePrefab(getRandomObject(assets.hallWallPrefabs), wallPosition, Quaternion.Euler(0, 90, 0));
        }
        if (!hasWest)
        {
            PlacePrefab(getRandomObject(assets.hallWallPrefabs), wallPosition, Quaternion.Euler(0, 270, 0));
        }
        
        // An x-running stair gets railingPrefabX on its north and south faces. A z-running stair
        // gets railingPrefab on its east and west faces.
        if (canPlaceRailingYm && rotated)
        {
            PlacePrefab(assets.railingPrefabX, wallPosition, Quaternion.Euler(0f, 0, 0));
        }
        if (canPlaceRailingYp && rotated)
        {
            PlacePrefab(assets.railingPrefabX, wallPosition, Quaternion.Euler(0, 180, 0));
        }
        if (canPlaceRailingXm && !rotated)
        {
            PlacePrefab(assets.railingPrefab, wallPosition, Quaternion.Euler(0, 90, 0));
        }
        if (canPlaceRailingXp && !rotated)
        {
            PlacePrefab(assets.railingPrefab, wallPosition, Quaternion.Euler(0, 270, 0));
        }
    }
    /// <summary>
    /// "startRoom" and "endRoom" return any of that room's 18 cells, including its upper layer.
    /// "room" returns a floor cell of a random room. Any other string returns Vector3Int.zero. Each
    /// call draws from the shared generator.
    /// </summary>
    public Vector3Int GetRandomRoomPosition(string roomType)
    { 
        if (roomType == "startRoom") 
        { 
            return startRoomPositions[random.Next(0, startRoomPositions.Count)]; 
        }

        if (roomType == "endRoom") 
        {
            return endRoomPositions[random.Next(0, endRoomPositions.Count)]; 
        }

        if (roomType == "room") 
        { 
            return GetRandomPositionInRoom(GetRandomRoom()); 
        }

        return Vector3Int.zero; 
    }

    /// <summary>
    /// The pick includes start and end rooms. GetRandomPositionInRoom replaces them, because they
    /// have no floor list.
    /// </summary>
    Room GetRandomRoom()
    {
        return rooms[random.Next(0, rooms.Count)];
    }

    /// <summary>
    /// Needs at least five rooms with floor cells, because it stops only after five different rooms
    /// are picked.
    /// </summary>
    public List<Vector3Int> GetKeyRoomPositions()
    {
        List<Room> addedRooms = new List<Room>(); 
        List<Vector3Int> returnPositions = new List<Vector3Int>(); 
        int count = 0; 
        while(count < 5) 
        { 
            Room room = GetRandomRoom(); 
            // A room without floor cells would hand back a cell of another room, maybe one already
            // picked.
            if (!roomPositions.ContainsKey(room) || roomPositions[room].Count == 0) continue;
            Vector3Int newPosition = GetRandomPositionInRoom(room); 
            // The position is drawn before the duplicate check, so a rejected duplicate still
            // advances the generator.
            if (addedRooms.Contains(room)) continue; 
            addedRooms.Add(room); returnPositions.Add(newPosition); 
            count++;
        }
        return returnPositions; 
    }
    
    /// <summary>
    /// Tries up to 10 times. A room with no floor list, such as the start or end room, is swapped
    /// for another random room on each failed try.
    /// </summary>
    Vector3Int GetRandomPositionInRoom(Room room)
    {
        int maxAttempts = 10;
        int attempts = 0;

        while (attempts < maxAttempts)
        {
            if (roomPositions.ContainsKey(room))
            {
                List<Vector3Int> positions = roomPositions[room];
                if (positions.Count > 0)
                {
                    return positions[random.Next(0, positions.Count)];
                }
            }
            
            Debug.LogWarning("Room not found, selecting a new one.");
            room = GetRandomRoom();
            attempts++;
        }

        // After 10 failures the origin is returned, which may not be a room cell.
        Debug.LogError("Failed to find a valid room after multiple attempts.");
        return Vector3Int.zero;
    }
}
