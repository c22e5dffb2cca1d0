using System;
using System.Collections.Generic;
using UnityEngine;

namespace Graphs
{
    /// <summary>
    /// A point of the graph, here the centre of a room.
    /// </summary>
    public class Vertex
    {
        public Vector3 Position;

        public Vertex(Vector3 position)
        {
            Position = position;
        }
    }

    /// <summary>
    /// A vertex that carries an item, such as the room it stands for.
    /// </summary>
    public class Vertex<T> : Vertex
    {
        public T Item;

        public Vertex(Vector3 position, T item) : base(position)
        {
            Item = item;
        }
    }

    /// <summary>
    /// A link between two vertices. Plain reference equality: Prim.Edge adds its own.
    /// </summary>
    public class Edge
    {
        public Vertex U;
        public Vertex V;

        public Edge(Vertex u, Vertex v)
        {
            U = u;
            V = v;
        }
    }

    /// <summary>
    /// 3D Delaunay triangulation by Bowyer-Watson: points go in one at a time, every tetrahedron
    /// whose circumsphere holds the point is removed, and the hole is filled from its boundary.
    /// Works on double copies nudged by a tiny fixed-seed offset, so lattice, flat and collinear
    /// room layouts still give one connected graph. The same input gives the same edges in the
    /// same order; fewer than two vertices give none.
    /// </summary>
    public class Delaunay3D
    {
        //Corner indices into the point array, ordered so the volume is positive.
        class Tetrahedron
        {
            public int[] Corners;
            public bool IsBad;
        }

        public List<Edge> Edges { get; private set; } = new List<Edge>();

        double[][] points;

        public static Delaunay3D Triangulate(List<Vertex> vertices)
        {
            var delaunay = new Delaunay3D();
            delaunay.Run(vertices);
            return delaunay;
        }

        void Run(List<Vertex> vertices)
        {
            int n = vertices.Count;
            if (n < 2) return;

            // Double copies, each nudged by up to 1e-7 of the extent so that cospherical points no
            // longer tie. The nudge stays far below how much any sphere the helper corners allow
            // bends over a cell, so on flat layouts it keeps no edge the exact points don't allow.
            points = new double[n + 4][];
            var min = new double[] { double.MaxValue, double.MaxValue, double.MaxValue };
            var max = new double[] { double.MinValue, double.MinValue, double.MinValue };
            for (int i = 0; i < n; i++)
            {
                var position = vertices[i].Position;
                points[i] = new double[] { position.x, position.y, position.z };
                for (int k = 0; k < 3; k++)
                {
                    min[k] = Math.Min(min[k], points[i][k]);
                    max[k] = Math.Max(max[k], points[i][k]);
                }
            }
            double extent = Math.Max(1.0, Math.Max(max[0] - min[0], Math.Max(max[1] - min[1], max[2] - min[2])));
            var random = new System.Random(7919);
            for (int i = 0; i < n; i++)
            {
                for (int k = 0; k < 3; k++) points[i][k] += (random.NextDouble() * 2 - 1) * extent * 1e-7;
            }

            // Helper tetrahedron far around all points, at indices n to n + 3.
            double m = extent * 100;
            double cx = (min[0] + max[0]) / 2 - m, cy = (min[1] + max[1]) / 2 - m, cz = (min[2] + max[2]) / 2 - m;
            points[n] = new double[] { cx, cy, cz };
            points[n + 1] = new double[] { cx + 4 * m, cy, cz };
            points[n + 2] = new double[] { cx, cy + 4 * m, cz };
            points[n + 3] = new double[] { cx, cy, cz + 4 * m };

            var tetrahedra = new List<Tetrahedron> { MakeTetrahedron(n, n + 1, n + 2, n + 3) };
            var faceCount = new Dictionary<(int, int, int), int>();
            var faces = new List<(int, int, int)>();

            for (int i = 0; i < n; i++)
            {
                faceCount.Clear();
                faces.Clear();

                // Collects the faces of every tetrahedron the new point invalidates.
                foreach (var t in tetrahedra)
                {
                    if (!InCircumsphere(t, points[i])) continue;
                    t.IsBad = true;
                    for (int skip = 0; skip < 4; skip++)
                    {
                        var c = new List<int>(t.Corners);
                        c.RemoveAt(skip);
                        c.Sort();
                        var face = (c[0], c[1], c[2]);
                        faceCount.TryGetValue(face, out int count);
                        if (count == 0) faces.Add(face);
                        faceCount[face] = count + 1;
                    }
                }

                tetrahedra.RemoveAll(t => t.IsBad);

                // Faces seen once bound the hole; each one joins the new point.
                foreach (var face in faces)
                {
                    if (faceCount[face] == 1) tetrahedra.Add(MakeTetrahedron(face.Item1, face.Item2, face.Item3, i));
                }
            }

            // Every pair of input vertices that a tetrahedron joins, once.
            var seen = new HashSet<long>();
            foreach (var t in tetrahedra)
            {
                var c = t.Corners;
                for (int j = 0; j < 4; j++)
                {
                    for (int k = j + 1; k < 4; k++)
                    {
                        int a = Math.Min(c[j], c[k]), b = Math.Max(c[j], c[k]);
                        if (b >= n) continue; // touches the helper tetrahedron
                        if (seen.Add((long)a * n + b)) Edges.Add(new Edge(vertices[a], vertices[b]));
                    }
                }
            }
        }

        Tetrahedron MakeTetrahedron(int a, int b, int c, int d)
        {
            // Swapping two corners flips the sign of the volume.
            if (Orientation(points[a], points[b], points[c], points[d]) < 0)
            {
                (a, b) = (b, a);
            }
            return new Tetrahedron { Corners = new[] { a, b, c, d } };
        }

        static double Orientation(double[] a, double[] b, double[] c, double[] d)
        {
            return Det3(b[0] - a[0], b[1] - a[1], b[2] - a[2],
                        c[0] - a[0], c[1] - a[1], c[2] - a[2],
                        d[0] - a[0], d[1] - a[1], d[2] - a[2]);
        }

        //True when e lies strictly inside the circumsphere of t.
        bool InCircumsphere(Tetrahedron t, double[] e)
        {
            // Rows are corner - e with the squared length fourth. For a positive tetrahedron that
            // 4x4 determinant is negative just when e is inside; this sums minus it by cofactors.
            var rows = new double[4][];
            for (int r = 0; r < 4; r++)
            {
                var p = points[t.Corners[r]];
                double x = p[0] - e[0], y = p[1] - e[1], z = p[2] - e[2];
                rows[r] = new[] { x, y, z, x * x + y * y + z * z };
            }
            double det = 0;
            for (int r = 0; r < 4; r++)
            {
                double[] a = rows[r == 0 ? 1 : 0], b = rows[r <= 1 ? 2 : 1], c = rows[r <= 2 ? 3 : 2];
                det += (r % 2 == 0 ? 1 : -1) * rows[r][3] * Det3(a[0], a[1], a[2], b[0], b[1], b[2], c[0], c[1], c[2]);
            }
            return det > 0;
        }

        static double Det3(double a, double b, double c, double d, double e, double f, double g, double h, double i)
        {
            return a * (e * i - f * h) - b * (d * i - f * g) + c * (d * h - e * g);
        }
    }
}
