/*
 * Defines a CamBam machining operation that cuts a slot alongside selected polyline geometry by
 * stacking offset passes in width and in Z. Property setters check the slot and tool parameters,
 * fill in Params defaults when a value is Default, and mark the owning file modified. When
 * toolpaths are generated, the worker turns the selected entities into a shape list, builds a
 * ToolpathSequence through ComputeSlotterToolpath, orders it with DetermineCuttingOrder and
 * detects rapids. PostProcess then writes the ordered toolpaths to G-code, shifting any item that
 * carries a Z offset.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing.Design;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using CamBam;
using CamBam.CAD;
using CamBam.CAM;
using CamBam.Geom;
using CamBam.UI;
using CamBam.Values;
using CamBam.Util.Design;

namespace Slotter
{
    /// <summary>
    /// IIcon supplies the images and keys shown for the operation in its active and inactive
    /// states.
    /// </summary>
    [Serializable]
    public class MOPSlotter : MOPFromGeometry, IIcon
    {
        /// <summary>
        /// Puts tool width, top of slot, width of slot and the inside flag into the Default state.
        /// Each setter that later receives a Default value caches the matching Params default.
        /// </summary>
        public MOPSlotter()
        {
            toolWidth = CBValue<double>.Default;
            topOfSlot = CBValue<double>.Default;
            widthOfSlot = CBValue<double>.Default;
            insideSlot = CBValue<bool>.Default;
        }

        //Copy constructor
        public MOPSlotter(MOPSlotter src)
            : base(src)
        {
            // Takes over all eight slotter parameters from src. Clone builds its result through
            // this constructor.
            toolWidth = src.toolWidth;
            topOfSlot = src.topOfSlot;
            widthOfSlot = src.widthOfSlot;
            insideSlot = src.insideSlot;
            cutOverlap = src.cutOverlap;
            toolClearance = src.toolClearance;
            cutIncrement = src.cutIncrement;
            bottomOfSlot = src.bottomOfSlot;
        }

        //This constructor is required for CADFileTree_EntitiesAdded()
        public MOPSlotter(CADFile file, Object[] objects)
            : base(file, objects)
        {
        }

        /// <summary>
        /// Name of the Machining Operator
        /// </summary>
        public override string MOPTypeName
        {
            // This fixed string is the operation's type name; InsertMOP later replaces the
            // instance Name with the text of its tree node.
            get { return "Slotter"; }
        }

        System.Drawing.Image IIcon.ActiveIconImage
        {
            get { return Properties.Resources.Slotter1; }
        }

        string IIcon.ActiveIconKey
        {
            get { return "Slotter1"; }
        }

        System.Drawing.Image IIcon.InactiveIconImage
        {
            get { return Properties.Resources.Slotter0; }
        }

        string IIcon.InactiveIconKey
        {
            get { return "Slotter0"; }
        }

        private CBValue<double> toolWidth;
        /// <summary>
        /// Width of cutting tool
        /// </summary>
        [DisplayName("Tool Width")]
        [DefaultValue(Params.DEFAULT_TOOL_WIDTH)]
        [Category("Tool")]
        [Description("Tool cutting width")]
        public CBValue<double> ToolWidth
        {
            get
            {
                return toolWidth;
            }
            set
            {
                // A concrete value of zero or less is rejected: the current field is flagged
                // Error, an error is logged, and the stored value is left as it was.
                if (value.IsValue && (value.Value <= 0))
                {
                    toolWidth.SetState(CBValueStates.Error);
                    log.Log(Params.ERROR, "ToolWidth must be greater than 0.");
                    return;
                }
                toolWidth = value;
                // A Default value gets the Params default cached and copied into Value, so later
                // reads of Cached yield a number.
                if (toolWidth.IsDefault)
                {
                    toolWidth.SetCache(Params.DEFAULT_TOOL_WIDTH);
                    toolWidth.Value = toolWidth.Cached;
                }
                SetDirty();
            }
        }

        /// <summary>
        /// Follows the ShouldSerialize naming pattern that XmlSerializer honours, so the property
        /// is written only when it is not Default.
        /// </summary>
        public bool ShouldSerializeToolWidth()
        {
            log.Log(Params.FINEST, "ShouldSerializeToolWidth(): {0}", !toolWidth.IsDefault);
            return !toolWidth.IsDefault;
        }


        private CBValue<double> cutOverlap;
        /// <summary>
        /// Overlap of cutting tool
        /// </summary>
        [Category("Tool")]
        [DefaultValue(Params.DEFAULT_CUT_OVERLAP)]
        [DisplayName("Cut Overlap")]
        [Description("Overlap for cuts in Z direction as a fraction of tool width")]
        public CBValue<double> CutOverlap
        {
            get
            {
                return cutOverlap;
            }
            set
            {
                if (value.IsValue)
                {
                    // Overlap must lie in [0, 1) because each Z level drops by toolwidth * (1 -
                    // overlap). A value of 1 would give a zero step, while width 4 with overlap
                    // 0.25 drops each level by 3.
                    if ((value.Value < 0) || (value.Value >= 1))
                    {
                        cutOverlap.SetState(CBValueStates.Error);
                        log.Log(Params.ERROR, "Cut overlap must be between 0 and 1.0.");
                        return;
                    }
                }
                cutOverlap = value;
                if (cutOverlap.IsDefault)
                {
                    cutOverlap.SetCache(Params.DEFAULT_CUT_OVERLAP);
                    cutOverlap.Value = cutOverlap.Cached;
                }
                SetDirty();
            }
        }

        /// <summary>
        /// Like the other ShouldSerialize methods, this keeps a Default overlap out of the XML.
        /// </summary>
        public bool ShouldSerializeCutOverlap()
        {
            log.Log(Params.FINEST, "ShouldSerializeCutOverlap(): {0}", !cutOverlap.IsDefault);
            return !cutOverlap.IsDefault;
        }


        private CBValue<double> toolClearance;
        /// <summary>
        /// Clearance for tool edge
        /// </summary>
        [DisplayName("Tool Clearance")]
        [Description("Tool edge clearance")]
        [DefaultValue(Params.DEFAULT_TOOL_CLEARANCE)]
        [Category("Cutting Depth")]
        public CBValue<double> ToolClearance
        {
            get
            {
                return toolClearance;
            }
            set
            {
                // Clearance is added to half the tool diameter for the first offset, which
                // supplies each pass's lead-in start point and end point.
                if (value.IsValue && (value.Value <= 0))
                {
                    toolClearance.SetState(CBValueStates.Error);
                    log.Log(Params.ERROR, "Tool Clearance must be greater than 0.");
                    return;
                }
                toolClearance = value;
                if (toolClearance.IsDefault)
                {
                    toolClearance.SetCache(Params.DEFAULT_TOOL_CLEARANCE);
                    toolClearance.Value = toolClearance.Cached;
                }
                SetDirty();
            }
        }

        public bool ShouldSerializeToolClearance()
        {
            log.Log(Params.FINEST, "ShouldSerializeToolClearance(): {0}", !toolClearance.IsDefault);
            return !toolClearance.IsDefault;
        }



        private CBValue<double> cutIncrement;
        /// <summary>
        /// Cut increment
        /// </summary>
        [DefaultValue(Params.DEFAULT_CUT_INCREMENT)]
        [DisplayName("Cut Increment")]
        [Category("Cutting Depth")]
        [Description("Cut width increment")]
        public CBValue<double> CutIncrement
        {
            get
            {
                return cutIncrement;
            }
            set
            {
                // Must be positive, because the width loop advances off_pass by this amount and
                // otherwise could never reach WidthOfSlot.
                if (value.IsValue && (value.Value <= 0))
                {
                    cutIncrement.SetState(CBValueStates.Error);
                    log.Log(Params.ERROR, "Cut Increment  must be greater than 0.");
                    return;
                }
                cutIncrement = value;
                if (cutIncrement.IsDefault)
                {
                    cutIncrement.SetCache(Params.DEFAULT_CUT_INCREMENT);
                    cutIncrement.Value = cutIncrement.Cached;
                }
                SetDirty();
            }
        }

        public bool ShouldSerializeCutIncrement()
        {
            log.Log(Params.FINEST, "ShouldSerializeCutIncrement(): {0}", !cutIncrement.IsDefault);
            return !cutIncrement.IsDefault;
        }


        private CBValue<double> topOfSlot;

        [DisplayName("Top of Slot")]
        [DefaultValue(Params.DEFAULT_TOP_OF_SLOT)]
        [Category("Cutting Depth")]
        [Description("Height of top of slot")]
        public CBValue<double> TopOfSlot
        {
            get
            {
                return topOfSlot;
            }
            set
            {
                // There is no range check here. ComputeSlotterToolpath skips an entity when
                // TopOfSlot minus ToolWidth lies below BottomOfSlot.
                topOfSlot = value;
                if (topOfSlot.IsDefault)
                {
                    topOfSlot.SetCache(Params.DEFAULT_TOP_OF_SLOT);
                    topOfSlot.Value = topOfSlot.Cached;
                }
                SetDirty();
            }
        }

        public bool ShouldSerializeTopOfSlot()
        {
            log.Log(Params.FINEST, "ShouldSerializeTopOfSlot(): {0}", !topOfSlot.IsDefault);
            return !topOfSlot.IsDefault;
        }

        private CBValue<double> bottomOfSlot;
        /// <summary>
        /// Height of bottom of the slot
        /// </summary>
        [Description("Height of bottom of slot")]
        [Category("Cutting Depth")]
        [DisplayName("Bottom of Slot")]
        [DefaultValue(Params.DEFAULT_BOTTOM_OF_SLOT)]
        public CBValue<double> BottomOfSlot
        {
            get
            {
                return bottomOfSlot;
            }
            set
            {
                // Bottom of slot is the lowest Z level; the descending loop clamps its last level
                // to this value.
                bottomOfSlot = value;
                if (bottomOfSlot.IsDefault)
                {
                    bottomOfSlot.SetCache(Params.DEFAULT_BOTTOM_OF_SLOT);
                    bottomOfSlot.Value = bottomOfSlot.Cached;
                }
                SetDirty();
            }
        }

        public bool ShouldSerializeBottomOfSlot()
        {
            log.Log(Params.FINEST, "ShouldSerializeBottomOfSlot(): {0}", !bottomOfSlot.IsDefault);
            return !bottomOfSlot.IsDefault;
        }

        private CBValue<double> widthOfSlot;


        [DisplayName("Width of Slot")]
        [DefaultValue(Params.DEFAULT_WIDTH_OF_SLOT)]
        [Category("Cutting Depth")]
        [Description("Width of slot")]
        public CBValue<double> WidthOfSlot
        {
            get
            {
                return widthOfSlot;
            }
            set
            {
                // Width of slot is the largest pass offset. Passes step up by CutIncrement and the
                // last one is clamped to this value.
                if (value.IsValue && (value.Value <= 0))
                {
                    widthOfSlot.SetState(CBValueStates.Error);
                    log.Log(Params.ERROR, "Width of slot must be greater than 0.");
                    return;
                }
                widthOfSlot = value;
                if (widthOfSlot.IsDefault)
                {
                    widthOfSlot.SetCache(Params.DEFAULT_WIDTH_OF_SLOT);
                    widthOfSlot.Value = widthOfSlot.Cached;
                }
                SetDirty();
            }
        }

        public bool ShouldSerializeWidthOfSlot()
        {
            log.Log(Params.FINEST, "ShouldSerializeWidthOfSlot(): {0}", !widthOfSlot.IsDefault);
            return !widthOfSlot.IsDefault;
        }

        private CBValue<bool> insideSlot;


        [Category("Cutting Depth")]
        [DisplayName("Inside Slot")]
        [Description("Inside slot")]
        [DefaultValue(Params.DEFAULT_INSIDE_SLOT)]
        public CBValue<bool> InsideSlot
        {
            get
            {
                return insideSlot;
            }
            set
            {
                
                // Decides the sign of every offset in ComputeSlotterToolpath: true gives +1 and
                // false gives -1.
                insideSlot = value;
                if (insideSlot.IsDefault)
                {
                    insideSlot.SetCache(Params.DEFAULT_INSIDE_SLOT);
                    insideSlot.Value = insideSlot.Cached;
                }
                SetDirty();
            }
        }

        public bool ShouldSerializeInsideSlot()
        {
            log.Log(Params.FINEST, "ShouldSerializeInsideSlot(): {0}", !insideSlot.IsDefault);
            return !insideSlot.IsDefault;
        }






        /// <summary>
        /// A place for adding logs.
        /// </summary>
        [XmlIgnore()]
        Logger log = new CamBamLogger();

        /// <summary>
        /// Replaces the logger, for example with a NullLogger. Because the field is XmlIgnore it is
        /// never serialized, and each new instance starts with a CamBamLogger from the field
        /// initializer.
        /// </summary>
        internal void SetLogger(Logger newValue)
        {
            log = newValue;
        }
        /// <summary>
        /// 
        /// Called when an AutoCBValue member should have its value recalculated.
        /// To add calculated values to the system, override this function in your
        /// MachineOp, check the name of the value to be calculated whether you 
        /// calculate it, and if so, return the value in toset (if possible, in Inch
        /// or mm (not radians or percents), and return true from this function. If
        /// the name is not one you calculate, call base.EvaluateAutoValue().
        /// </summary>
        public override bool EvaluateAutoCBValue(ICBValue toset, string name)
        {
            // Only logs the requested name; every auto value is still computed by the base class.
            log.Log(Params.FINEST, "EvaluateAutoValue {0}", name);
            return base.EvaluateAutoCBValue(toset, name);
        }

        /// <summary>
        /// Marks the owning CADFile as modified, and does nothing while the operation has no file.
        /// </summary>
        private void SetDirty()
        {
            if (CADFile != null)
            {
                CADFile.Modified = true;
            }
        }



        #region Clone & Update

        public override MachineOp Clone()
        {
            // Goes through the copy constructor, so the clone carries the same slotter parameters.
            return new MOPSlotter(this);
        }



        #endregion



        #region Toolpath Calculations


        /// <summary>
        /// Main routine.
        /// </summary>
        protected override void _GenerateToolpathsWorker()
        {
            // Any exception shows a message box, sets the status to Error and is passed to the
            // host handler. The finally block runs _GenerateToolpathsFinal on every path,
            // including the early return when there are no shapes.
            try
            {
                // Old toolpaths are dropped first, so an empty selection leaves the operation with
                // none.
                ClearToolpaths();

                ShapeList shapes = CreateShapeList();
                if (shapes.Count == 0)
                {
                    return;
                }

                // Create & fill in enough information into the ToolpathSequence object for later analysis
                ToolpathSequence tseq = CreateToolpathSequence(shapes);
                // The sequence is attached before ordering and rapid detection, which then work on
                // the same object.
                SetToolpathSequence(tseq);

                // Determine cut order
                DetermineCuttingOrder(tseq);

                // Detect rapid moves
                tseq.DetectRapids(this, GetDistanceThreshold());


                // Only an Unknown status is promoted to Valid; a status set elsewhere during
                // generation is kept.
                if (MachineOpStatus == MachineOpStatus.Unknown)
                {
                    MachineOpStatus = MachineOpStatus.Valid;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("ERROR: " + ex.ToString());

                MachineOpStatus = MachineOpStatus.Error;
                ThisApplication.HandleException(ex);
            }
            finally
            {
                // Always call this to clean up
                this._GenerateToolpathsFinal();
            }
        }

        /// <summary>
        /// Builds the shapes from the entities listed in PrimitiveIds, with the clone and
        /// transformation options set before AddEntities runs.
        /// </summary>
        private ShapeList CreateShapeList()
        {
            ShapeList shapes = new ShapeList();
            shapes.CloneEntities = true;
            shapes.ApplyTransformations = true;
            shapes.AddEntities(_CADFile, PrimitiveIds);
            return shapes;
        }

        private ToolpathSequence CreateToolpathSequence(ShapeList shapes)
        {
            ToolpathSequence tseq = new ToolpathSequence(this);
            foreach (ShapeListItem item in shapes)
            {

                // MText, Region and PointList shapes are logged and skipped. Every other shape
                // goes to ComputeSlotterToolpath, which casts it to Polyline; any other
                // non-polyline shape throws there, and the worker's catch marks the operation
                // Error.
                if (!(item.Shape is MText || item.Shape is Region || item.Shape is PointList))
                {
                    ComputeSlotterToolpath(tseq, item);
                }
                else
                {
                    log.Log(Params.ERROR, "I don't know what to do with a {0}", item.Shape.GetType());
                }
            }
            return tseq;
        }

        /// <summary>
        /// The outlay of the slotter is:
        /// 
        ///  Top of 1st Slot +-----------------------+  Top of 2nd Slot +----------------------+
        ///                  |                       |                  |                      |
        ///                  |                       |                  |                      |
        ///                  |                       |                  |                      |
        /// X =              |                       +------------------+                      |
        /// Top of Slot      |                       |\         ^       |
        ///                  |                       | \        |       |                      |
        ///                  | 1st Slot              |  \       | 2nd Slot                     |
        ///                  |                       |   ^      |       |
        ///                  |                       |   |      |       |                      |
        /// X -              |                       |   v      |       |                      |
        /// Width of Slot    +-----------------------+------------------+----------------------+
        ///                         |<Profiles>|    |<Tool Dia>|  
        /// X =                                                              Bottom of Slot
        /// Bottom of Slot
        ///
        /// Top of Slot  = The height at which the 1st cutting surface commences
        /// Width of Slot = The maximum offset from the path of the source CAD entities to be excavated
        /// Bottom of Slot  = The depth at which the last cutting surface terminates.
        /// Inside Slot = true/false, whether to calculate an inside or outside slot with respect to the input
        /// Cut Increment = The width step between successive offset passes
        /// Tool diameter - Usual definition here. 
        /// 
        /// </summary>
        private void ComputeSlotterToolpath(ToolpathSequence tseq, ShapeListItem item)
        {
            // sectionIndex counts Z levels within one width pass and restarts at 0 for each pass.
            // passIndex counts width passes across all offset polylines of this entity, and
            // entityIndex stays -1.
            int sectionIndex = 0;
            int passIndex = 0;
            EntityIdentifier entityID = item.EntityID;
            int entityIndex = -1;
            double insideoutsideFlag = 1.0;


            // Each parameter is read once through Cached; a Default parameter yields the value its
            // setter cached from Params.
            double toolwidth = ToolWidth.Cached;
            double cutoverlap = CutOverlap.Cached;

            double wos = WidthOfSlot.Cached;
            double tos = TopOfSlot.Cached;
            bool inside = InsideSlot.Cached;
            // Diameter of tool
            double dia = ToolDiameter.Cached;
            // Cut step size
            double cutincrement = CutIncrement.Cached;
            // Bottom of slot
            double bos = BottomOfSlot.Cached;
            // Tool cutting edge must not be closer than this value to the source object.
            double toolclearance = ToolClearance.Cached;



            // Maximum depth of slot is:  tos - toolwidth



            double off_offset = 0;
            double off_pass = 0;



            // The flag multiplies every offset distance below, so setting Inside Slot to false
            // moves all offsets to the other side of the entity.
            if (inside)
            {
                insideoutsideFlag = 1.0;
            }
            else
            {
                insideoutsideFlag = -1.0;
            }


            Polyline polyline = (Polyline) item.Shape;

            Polyline[] offsets;
            // Check minimum slot depth condition.

            bool topologyWarningShown = false;

            // With top 10 and tool width 3 the first Z level is 7. A bottom of 8 would lie above
            // that level, so the entity is skipped with a warning.
            if (tos - toolwidth < bos)
            {
                MessageBox.Show(CamBam.Util.TextTranslation.Translate("WARNING - The tool width is greater than the specified slot"));
                return;

            }

            if (toolwidth <= 0)
            {
                log.Log(Params.ERROR, "ToolWidth must be greater than 0.");
                return;
            }

  
                // atol - Absolute tolerance of the Polygon  given in mm (or inches - see CAMTolerance)
                offsets = polyline.CreateOffsetPolyline( (-dia / 2 - toolclearance)*insideoutsideFlag, 0.001);

                // The first offset sits half a diameter plus the clearance away from the entity;
                // dia 6 with clearance 2 gives -5 for an inside slot. Its points serve only as the
                // lead-in start and end of each pass, and a null or empty result produces no
                // toolpath for this entity.
                if (offsets != null && offsets.Count() != 0)
                {
                    // Loop for each offset polyline generated. Usually only 1
                    int i = 0;
                    // foreach keeps enumerating this first array even though offsets is reassigned
                    // inside the loop. The index i picks the polyline at the same position in each
                    // pass's new offset result.
                    foreach (Polyline offsetpoly in offsets)
                    {


                        Point3F polystart = offsetpoly.FirstPoint;
                        Point3F polyend = offsetpoly.LastPoint;

                        // If the polyline WAS closed, we need to add the starting point
                        // to the end to "close" it. If it was NOT closed, we don't want
                        // to add a segment.

                        if (offsetpoly.Closed)
                        {
                            // A closed offset ends where it began, so its first point is also used
                            // as the exit point.
                            polyend = polystart;
                        }

                        bool wosReached = false;

                        // Calculate for each pass along the Z axis.

                        off_pass = cutincrement;
                        off_offset = tos - toolwidth;
                        sectionIndex = 0;
                        // Width passes run upward from CutIncrement, and the pass that reaches or
                        // passes WidthOfSlot is clamped to it and ends the loop. With increment 1
                        // and width 2.5 the passes sit at 1, 2 and 2.5.
                        while (off_pass <= wos + cutincrement && !wosReached)
                        {

                            if (off_pass >= wos)
                            {
                                off_pass = wos;
                                wosReached = true;
                            }


                            // Every width pass starts again at the top Z level.
                            off_offset = tos - toolwidth;
                            // Each pass is offset by its width less half the diameter, so with dia
                            // 6 the pass at 1 lies at -2 times the flag.
                            double passOffset = (off_pass - dia / 2) * insideoutsideFlag;

                            offsets = polyline.CreateOffsetPolyline(passOffset, 0.001);


                            // If this pass produced fewer polylines than index i needs, the path
                            // has split or merged. The pass is then skipped and the warning is
                            // shown at most once per entity.
                            if (offsets != null && i < offsets.Count())
                            {
                                Polyline offsetpoly2 = offsets[i];
                                // A closed pass path gets its first point appended so it returns
                                // to the start. The exit point is then appended and the lead-in
                                // start is inserted before the first segment.
                                if (offsetpoly2.Closed)
                                {
                                    offsetpoly2.Add(offsetpoly2.FirstPoint);
                                }
                                PolylineItem leadInSegment = new PolylineItem(offsetpoly.FirstPoint);
                                offsetpoly2.Add(polyend);
                                offsetpoly2.InsertSegmentBefore(0, leadInSegment);

                                bool bosReached = false;
                                sectionIndex = 0;

                                // Z levels descend from TopOfSlot minus ToolWidth by toolwidth *
                                // (1 - overlap), and the level that reaches or drops below
                                // BottomOfSlot is clamped to it and is the last. With top 10,
                                // width 3, bottom 2 and no overlap, the levels are 7, 4 and 2.
                                while (off_offset >= bos - toolwidth && !bosReached)
                                {

                                    // What a bummer.Need to catch out the case where the off_offset is either
                                    // too small or too BIG after the offset was changed by a fixed increment derived from
                                    // the toolwidth.



                                    if (off_offset <= bos)
                                    {
                                        off_offset = bos;
                                        bosReached = true;
                                    }





                                    // Each Z level gets a new polyline built from the pass path
                                    // and moved to its height. When the move is baked into the
                                    // points, the transform is reset to identity.
                                    Polyline profile = new Polyline(offsetpoly2);

                                    profile.Transform.Translate(0, 0, off_offset);
                                    if (profile.ApplyTransformation())
                                    {
                                        profile.Transform = Matrix4x4F.Identity;
                                    }


                                    tseq.Add(sectionIndex, passIndex, entityID, entityIndex, profile,
                                                profile.Direction,
                                                Point3F.Undefined, 0);

                                    off_offset -= toolwidth * (1 - cutoverlap);
                                    sectionIndex++;
                                }
                            }
                            else
                            {
                                if (!topologyWarningShown)
                                {
                                    MessageBox.Show(CamBam.Util.TextTranslation.Translate("WARNING - The cutter path topology is changing,\nThe tool path will most probably not be correct.\nThis could be due to a narrow neck on an inside slot."));
                                }
                                topologyWarningShown = true;
                            }

                            off_pass += cutincrement;
                            passIndex++;

                        }
                        
                        i++;
                    }
                }
                else
                {
                    MessageBox.Show(CamBam.Util.TextTranslation.Translate("WARNING - Error creating offset Polyline, it is probable that the CAD entity\nis not large enough to allow cutter to fit inside its boundary."));
                }
            
        }





        private List<Surface> ComputeCutSurfaces(List<ToolpathItem> tpil)
        {
            List<Surface> renderedCutSurfaces = new List<Surface>();

            foreach (ToolpathItem tpi in tpil)
            {


            }
            return renderedCutSurfaces;
        }

        #endregion Toolpath Calculation

        #region GCode
        /// <summary>
        /// Adds nothing beyond the base preprocessing.
        /// </summary>
        public override bool PreProcess(MachineOpToGCode gcg)
        {
            return base.PreProcess(gcg);
        }


        // Note, the movement speeds used are CamBam generated, these could be 
        // replaced by having each MOP specify a feed, at thios point in the 
        // machining process, we have an optional opportunity to create a gcode
        // line that sets each feed in the machine.
        // 


        /// <summary>
        /// 
        /// Generates GCode
        /// 
        /// </summary>
        /// <param name="gcg"></param>
        /// 
        public override void PostProcess(MachineOpToGCode gcg)
        {


            // The stock height comes from the operation's StockSurface and is set before any path
            // is appended.
            gcg.DefaultStockHeight = this.StockSurface.Cached;

            if (Toolpaths2 != null)
            {
                // Paths are written in CutOrder, the index list built during ordering, rather than
                // in the order they were added.
                foreach (int index in Toolpaths2.CutOrder)
                {
                    ToolpathItem tpi = Toolpaths2.Toolpaths[index];
                    Polyline polyline = tpi.Toolpath;

                    // A non-zero ZOffset is applied to a clone, so the stored toolpath keeps its
                    // own heights. With ZOffset -1, a path at Z 7 is written at Z 6.
                    if (tpi.ZOffset != 0)
                    {
                        polyline = (Polyline)polyline.Clone();
                        Matrix4x4F mtx = new Matrix4x4F();
                        mtx.Translate(0, 0, tpi.ZOffset);
                        polyline.ApplyTransformation(mtx);
                    }

                    gcg.AppendPolyLine(polyline, double.NaN);
                }

            }
            // The base call comes last, after every path has been appended.
            base.PostProcess(gcg);
        }

        #endregion


        internal void DetermineCuttingOrder(ToolpathSequence tseq)
        {
            // The split-point option and the tool diameter are set before any ordering call. None
            // uses BuildCutOrder with conventional milling, Contour uses BuildCutOrderEx_Inside
            // with inside first, and any other mode falls back to BuildSimpleCutOrder.
            tseq.UseSplitPoint3D = true;
            tseq.ToolDiameter = ToolDiameter.Cached;
            if (OptimisationMode.Cached == OptimisationModes.None)
            {
                // Determine cut order without multidepth optimisation
                tseq.BuildCutOrder(CutOrderingOption.None,
                    MillingDirectionOptions.OptimiseConventional, GetDistanceThreshold(), StartPoint);
            }
            else if (OptimisationMode.Cached == OptimisationModes.Contour)
            {
                tseq.BuildCutOrderEx_Inside(CutOrderingOption.None,
                    MillingDirectionOptions.OptimiseConventional,
                    SpindleDirection.Cached, GetDistanceThreshold(), StartPoint, InsideOutsideOptions.InsideFirst);
            }
            else
            {
                tseq.BuildSimpleCutOrder();
            }
        }




    }
}
