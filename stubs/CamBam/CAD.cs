// A plain stand-in for the host program's drawing and its entities, written from what the plug-in
// calls. Offsets of closed polylines are handed on to Clipper2.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CamBam.CAM;
using CamBam.Geom;
using Clipper2Lib;

namespace CamBam.CAD
{
    [XmlInclude(typeof(Polyline)), XmlInclude(typeof(MText)), XmlInclude(typeof(Region)), XmlInclude(typeof(PointList))]
    public abstract class Entity
    {
        public int ID;
        public Matrix4x4F Transform = new Matrix4x4F();

        public virtual Entity Clone()
        {
            Entity copy = (Entity) MemberwiseClone();
            copy.Transform = Transform.Copy();
            return copy;
        }

        /// <summary>Bakes Transform into the geometry; false when the entity has none to move.</summary>
        public virtual bool ApplyTransformation()
        {
            return false;
        }
    }

    public class MText : Entity
    {
    }

    public class Region : Entity
    {
    }

    public class PointList : Entity
    {
    }

    public class Surface
    {
    }

    public class EntityIdentifier
    {
        public int ID;
    }

    public class PolylineItem
    {
        public Point3F Point;

        public PolylineItem()
        {
        }

        public PolylineItem(Point3F point)
        {
            Point = point;
        }
    }

    /// <summary>A polyline of straight segments through its points.</summary>
    public class Polyline : Entity
    {
        public List<PolylineItem> Points = new List<PolylineItem>();
        public bool Closed;

        public Polyline()
        {
        }

        public Polyline(Polyline src)
        {
            ID = src.ID;
            Closed = src.Closed;
            Transform = src.Transform.Copy();
            Points.AddRange(src.Points);
        }

        public Polyline(IEnumerable<Point3F> points, bool closed)
        {
            Points.AddRange(points.Select(p => new PolylineItem(p)));
            Closed = closed;
        }

        public Point3F FirstPoint
        {
            get { return Points[0].Point; }
        }

        public Point3F LastPoint
        {
            get { return Points[Points.Count - 1].Point; }
        }

        /// <summary>The turning sense of the points, from their signed area.</summary>
        public RotationDirection Direction
        {
            get
            {
                double area = 0;
                for (int i = 0; i < Points.Count; i++)
                {
                    Point3F a = Points[i].Point, b = Points[(i + 1) % Points.Count].Point;
                    area += a.X * b.Y - b.X * a.Y;
                }
                return area >= 0 ? RotationDirection.CCW : RotationDirection.CW;
            }
        }

        public void Add(Point3F point)
        {
            Points.Add(new PolylineItem(point));
        }

        public void InsertSegmentBefore(int index, PolylineItem item)
        {
            Points.Insert(index, item);
        }

        public override Entity Clone()
        {
            return new Polyline(this);
        }

        public override bool ApplyTransformation()
        {
            ApplyTransformation(Transform);
            return true;
        }

        public void ApplyTransformation(Matrix4x4F matrix)
        {
            for (int i = 0; i < Points.Count; i++)
            {
                Points[i] = new PolylineItem(matrix.Apply(Points[i].Point));
            }
        }

        /// <summary>
        /// A positive distance moves a closed polyline outward and a negative one inward; an open
        /// one goes to the right of its direction for a positive distance. The result has as many
        /// pieces as the offset shape, and is null when the shape vanishes.
        /// </summary>
        public Polyline[] CreateOffsetPolyline(double distance, double tolerance)
        {
            if (Points.Count < 2)
            {
                return new Polyline[0];
            }
            double z = FirstPoint.Z;
            if (Closed)
            {
                PathD path = new PathD(Points.Select(p => new PointD(p.Point.X, p.Point.Y)));
                PathsD pieces = Clipper.InflatePaths(new PathsD { path }, distance, JoinType.Round, EndType.Polygon, 2, 6, tolerance);
                return pieces.Count == 0 ? null : pieces.Select(piece => new Polyline(piece.Select(p => new Point3F(p.x, p.y, z)), true)).ToArray();
            }
            // Each vertex moves along the mitre of the right-hand normals of its two segments.
            Point3F[] pts = Points.Select(p => p.Point).ToArray();
            Polyline offset = new Polyline();
            for (int i = 0; i < pts.Length; i++)
            {
                Point3F n1 = RightNormal(pts[Math.Max(i - 1, 0)], pts[Math.Max(i, 1)]);
                Point3F n2 = RightNormal(pts[Math.Min(i, pts.Length - 2)], pts[Math.Min(i + 1, pts.Length - 1)]);
                double k = distance / (1 + n1.X * n2.X + n1.Y * n2.Y);
                offset.Add(new Point3F(pts[i].X + (n1.X + n2.X) * k, pts[i].Y + (n1.Y + n2.Y) * k, pts[i].Z));
            }
            return new[] { offset };
        }

        private static Point3F RightNormal(Point3F a, Point3F b)
        {
            double length = Math.Sqrt((b.X - a.X) * (b.X - a.X) + (b.Y - a.Y) * (b.Y - a.Y));
            return new Point3F((b.Y - a.Y) / length, (a.X - b.X) / length, 0);
        }
    }

    /// <summary>The drawing: its entities and its parts, which hold the machining operations.</summary>
    public class CADFile
    {
        /// <summary>Types that plug-ins add to the drawing's XML serializer.</summary>
        public static List<Type> ExtraTypes;

        public List<Entity> Entities = new List<Entity>();
        public List<CAMPart> Parts = new List<CAMPart>();

        [XmlIgnore]
        public CAMPart ActivePart;

        [XmlIgnore]
        public bool Modified;

        public CAMPart EnsureActivePart(bool create)
        {
            if (ActivePart == null && create)
            {
                ActivePart = new CAMPart { Name = "Part" + (Parts.Count + 1) };
                Parts.Add(ActivePart);
            }
            return ActivePart;
        }

        private static XmlSerializer Serializer()
        {
            return new XmlSerializer(typeof(CADFile), (ExtraTypes ?? new List<Type>()).Distinct().ToArray());
        }

        public void Save(string path)
        {
            using (Stream stream = File.Create(path))
            {
                Serializer().Serialize(stream, this);
            }
            Modified = false;
        }

        public static CADFile Open(string path)
        {
            CADFile file;
            using (Stream stream = File.OpenRead(path))
            {
                file = (CADFile) Serializer().Deserialize(stream);
            }
            foreach (CAMPart part in file.Parts)
            {
                foreach (MachineOp mop in part.MachineOps)
                {
                    mop.Part = part;
                    mop._CADFile = file;
                }
            }
            file.ActivePart = file.Parts.FirstOrDefault();
            return file;
        }
    }
}
