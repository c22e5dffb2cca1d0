using UnityEngine;

/// <summary>
/// A box of cells holding one T each. Positions are in world cells; the grid stores them shifted
/// by Offset, so it covers Offset to Offset + Size - 1. Reading or writing outside throws.
/// </summary>
public class Grid3D<T>
{
    T[,,] data;

    public Vector3Int Size { get; private set; }
    public Vector3Int Offset { get; set; }

    public Grid3D(Vector3Int size, Vector3Int offset)
    {
        Size = size;
        Offset = offset;

        data = new T[size.x, size.y, size.z];
    }

    //Checks if a position lies inside the grid.
    public bool InBounds(Vector3Int pos)
    {
        pos -= Offset;
        return pos.x >= 0 && pos.x < Size.x
            && pos.y >= 0 && pos.y < Size.y
            && pos.z >= 0 && pos.z < Size.z;
    }

    public T this[Vector3Int pos]
    {
        get
        {
            pos -= Offset;
            return data[pos.x, pos.y, pos.z];
        }
        set
        {
            pos -= Offset;
            data[pos.x, pos.y, pos.z] = value;
        }
    }
}
