// A plain stand-in for the host program's machining side, written from what the plug-in calls:
// operations, shape lists, toolpath sequences and the G-code writer. It does no cut-order
// optimisation: every cut order is the order in which the toolpaths were added.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CamBam.CAD;
using CamBam.Geom;
using CamBam.Values;

namespace CamBam.CAM
{
    public enum MachineOpStatus { Unknown, Valid, Error }

    public enum OptimisationModes { Standard, None, Contour }

    public enum SpindleDirections { CW, CCW }

    public enum CutOrderingOption { None }

    public enum MillingDirectionOptions { OptimiseConventional }

    public enum InsideOutsideOptions { InsideFirst }

    public class CAMPart
    {
        public string Name;
        public List<MachineOp> MachineOps = new List<MachineOp>();
    }

    public abstract class MachineOp
    {
        public string Name;

        [XmlIgnore]
        public CAMPart Part;

        protected internal CADFile _CADFile;

        protected MachineOp()
        {
        }

        protected MachineOp(MachineOp src)
        {
            Name = src.Name;
            Part = src.Part;
            _CADFile = src._CADFile;
            ToolDiameter = src.ToolDiameter;
            StockSurface = src.StockSurface;
            OptimisationMode = src.OptimisationMode;
            SpindleDirection = src.SpindleDirection;
            StartPoint = src.StartPoint;
        }

        [XmlIgnore]
        public CADFile CADFile
        {
            get { return _CADFile; }
        }

        public abstract string MOPTypeName { get; }

        public CBValue<double> ToolDiameter { get; set; }
        public CBValue<double> StockSurface { get; set; }
        public CBValue<OptimisationModes> OptimisationMode { get; set; }
        public CBValue<SpindleDirections> SpindleDirection { get; set; }
        public Point3F StartPoint { get; set; }

        [XmlIgnore]
        public MachineOpStatus MachineOpStatus { get; set; }

        [XmlIgnore]
        public ToolpathSequence Toolpaths2 { get; private set; }

        public abstract MachineOp Clone();

        public virtual bool EvaluateAutoCBValue(ICBValue toset, string name)
        {
            return false;
        }

        /// <summary>
        /// The host's entry: each setting still in default state goes back through its setter, so
        /// that the operation fills in its default, then the toolpaths are made.
        /// </summary>
        public void GenerateToolpaths()
        {
            foreach (var property in GetType().GetProperties().Where(p => p.CanWrite && typeof(ICBValue).IsAssignableFrom(p.PropertyType)))
            {
                ICBValue value = (ICBValue) property.GetValue(this);
                if (value.IsDefault)
                {
                    property.SetValue(this, value);
                }
            }
            MachineOpStatus = MachineOpStatus.Unknown;
            _GenerateToolpathsWorker();
        }

        protected abstract void _GenerateToolpathsWorker();

        protected void _GenerateToolpathsFinal()
        {
        }

        protected void ClearToolpaths()
        {
            Toolpaths2 = null;
        }

        protected void SetToolpathSequence(ToolpathSequence sequence)
        {
            Toolpaths2 = sequence;
        }

        protected double GetDistanceThreshold()
        {
            return ToolDiameter.Cached;
        }

        public virtual bool PreProcess(MachineOpToGCode gcg)
        {
            return true;
        }

        public virtual void PostProcess(MachineOpToGCode gcg)
        {
        }
    }

    /// <summary>An operation on entities of the drawing, kept by their ids.</summary>
    public abstract class MOPFromGeometry : MachineOp
    {
        public int[] PrimitiveIds;

        protected MOPFromGeometry()
        {
        }

        protected MOPFromGeometry(MOPFromGeometry src)
            : base(src)
        {
            PrimitiveIds = src.PrimitiveIds;
        }

        protected MOPFromGeometry(CADFile file, object[] objects)
        {
            _CADFile = file;
            PrimitiveIds = objects.Cast<Entity>().Select(e => e.ID).ToArray();
        }
    }

    public class ShapeListItem
    {
        public EntityIdentifier EntityID;
        public Entity Shape;
    }

    public class ShapeList : List<ShapeListItem>
    {
        public bool CloneEntities;
        public bool ApplyTransformations;

        public void AddEntities(CADFile file, int[] ids)
        {
            foreach (int id in ids)
            {
                Entity entity = file.Entities.First(e => e.ID == id);
                if (CloneEntities)
                {
                    entity = entity.Clone();
                }
                if (ApplyTransformations && entity.ApplyTransformation())
                {
                    entity.Transform = Matrix4x4F.Identity;
                }
                Add(new ShapeListItem { EntityID = new EntityIdentifier { ID = id }, Shape = entity });
            }
        }
    }

    public class ToolpathItem
    {
        public Polyline Toolpath;
        public double ZOffset;
    }

    public class ToolpathSequence
    {
        public List<ToolpathItem> Toolpaths = new List<ToolpathItem>();
        public List<int> CutOrder = new List<int>();
        public bool UseSplitPoint3D;
        public double ToolDiameter;

        public ToolpathSequence(MachineOp mop)
        {
        }

        /// <summary>
        /// Only the toolpath and its Z offset are kept in this stub; the section, pass, entity,
        /// direction and start point arguments are ignored, whereas CamBam's sequence records them
        /// with each toolpath for ordering.
        /// </summary>
        public void Add(int sectionIndex, int passIndex, EntityIdentifier entityID, int entityIndex, Polyline toolpath,
            RotationDirection direction, Point3F startPoint, double zOffset)
        {
            Toolpaths.Add(new ToolpathItem { Toolpath = toolpath, ZOffset = zOffset });
        }

        public void BuildCutOrder(CutOrderingOption ordering, MillingDirectionOptions milling, double distanceThreshold, Point3F startPoint)
        {
            BuildSimpleCutOrder();
        }

        public void BuildCutOrderEx_Inside(CutOrderingOption ordering, MillingDirectionOptions milling, SpindleDirections spindle,
            double distanceThreshold, Point3F startPoint, InsideOutsideOptions insideOutside)
        {
            BuildSimpleCutOrder();
        }

        public void BuildSimpleCutOrder()
        {
            CutOrder = Enumerable.Range(0, Toolpaths.Count).ToList();
        }

        /// <summary>Nothing to mark: the stand-in's writer moves rapidly to every toolpath's start.</summary>
        public void DetectRapids(MachineOp mop, double distanceThreshold)
        {
        }
    }

    /// <summary>The host's G-code writer.</summary>
    public class MachineOpToGCode
    {
        private readonly TextWriter output;
        public double DefaultStockHeight;

        public MachineOpToGCode(TextWriter output)
        {
            this.output = output;
        }

        /// <summary>A rapid move to the first point, then feed moves through the others.</summary>
        public void AppendPolyLine(Polyline polyline, double feedRate)
        {
            List<Point3F> points = polyline.Points.Select(p => p.Point).ToList();
            if (polyline.Closed && !points[0].Equals(points[points.Count - 1]))
            {
                points.Add(points[0]);
            }
            for (int i = 0; i < points.Count; i++)
            {
                output.WriteLine(FormattableString.Invariant($"{(i == 0 ? "G0" : "G1")} X{points[i].X:0.####} Y{points[i].Y:0.####} Z{points[i].Z:0.####}"));
            }
        }
    }
}
