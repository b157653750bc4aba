using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.CAM;
using CamBam.Geom;
using CamBam.UI;
using CamBam.Values;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Slotter.Tests
{
    /// <summary>Each test starts the stand-in host and loads the plug-in into it, as the example does.</summary>
    public class SlotterTests : IDisposable
    {
        /// <summary>
        /// A 40 x 30 rectangle with its corner at the origin, listed counter-clockwise; Distance
        /// below measures against exactly this shape.
        /// </summary>
        const string Rect = "0,0 40,0 40,30 0,30";
        /// <summary>
        /// Holds everything the stub's AddLogMessage writes to standard error, so tests can look
        /// for messages such as "must be" or an exception name.
        /// </summary>
        readonly StringWriter log = new StringWriter();
        readonly CamBamUI ui = new CamBamUI();

        public SlotterTests()
        {
            Console.SetError(log);
        }

        public void Dispose()
        {
            // The window belongs to this test's CamBamUI; disposing it keeps the next test's
            // window the only one open.
            ThisApplication.TopWindow.Dispose();
        }

        /// <summary>
        /// An entity type the plug-in has never seen and that is no Polyline; the test below
        /// expects it to end in an InvalidCastException and an Error status.
        /// </summary>
        public class Circle : Entity
        {
        }

        /// <summary>
        /// Parses "x,y x,y ..." into a closed polyline at Z 0; for example "0,0 5,0 5,5" gives the
        /// points (0,0,0), (5,0,0) and (5,5,0).
        /// </summary>
        static Polyline Shape(string points, int id = 1)
        {
            return new Polyline(points.Split(' ').Select(p => p.Split(',').Select(double.Parse).ToArray())
                .Select(xy => new Point3F(xy[0], xy[1], 0)), true) { ID = id };
        }

        static ToolStripItem Find(ToolStripItemCollection items, string text)
        {
            return items.Cast<ToolStripItem>().First(item => item.Text == text);
        }

        /// <summary>
        /// Finds the Machine submenu by the Name the stub UI gives it; First throws when Slotter is
        /// missing, so a call that returns proves the item is there.
        /// </summary>
        ToolStripItem ContextItem()
        {
            return Find(((ToolStripMenuItem) ui.ViewContextMenus.ViewContextMenu.Items["machineToolStripMenuItem"]).DropDownItems, "Slotter");
        }

        /// <summary>
        /// Single throws unless there is exactly one ToolStripContainer with exactly one
        /// CAMToolStrip in its top panel.
        /// </summary>
        static CAMToolStrip Toolbar()
        {
            return ThisApplication.TopWindow.Controls.OfType<ToolStripContainer>().Single().TopToolStripPanel.Controls.OfType<CAMToolStrip>().Single();
        }

        /// <summary>Runs the action while a timer closes every message box it opens; returns their captions.</summary>
        static List<string> Boxes(Action action)
        {
            List<string> captions = new List<string>();
            Timer timer = new Timer { Interval = 100 };
            timer.Tick += (s, e) =>
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().Where(f => f.Modal).ToList())
                {
                    captions.Add(box.Text);
                    box.Close();
                }
            };
            timer.Start();
            action();
            timer.Stop();
            return captions;
        }

        /// <summary>
        /// Shows the window (its Load puts the toolbar button on), selects the entities in the active
        /// view's drawing and clicks Slotter in the menu, the context menu or the toolbar.
        /// </summary>
        MOPSlotter Insert(string where, params Entity[] entities)
        {
            // The entities are added to the active view's drawing so the ids the operation keeps
            // can be found again when toolpaths are made.
            SlotterPlugin.InitPlugin(ui);
            ThisApplication.TopWindow.Show();
            ui.ActiveView.CADFile.Entities.AddRange(entities);
            ui.ActiveView.SelectedEntities = entities;
            ToolStripItem item = where == "menu" ? Find(ui.Menus.mnuMachining.DropDownItems, "Slotter")
                : where == "context" ? ContextItem()
                : Toolbar().Items.Cast<ToolStripItem>().Single(i => i.ToolTipText == "Slotter");
            item.PerformClick();
            // Assert.Single fails when the click adds no operation, or more than one, to the
            // active part.
            return (MOPSlotter) Assert.Single(ui.ActiveView.CADFile.ActivePart.MachineOps);
        }

        /// <summary>
        /// Tool width 3 sets the depth step and cut increment 2 the pass widths across the slot
        /// width 5; the toolpath test below traces these numbers.
        /// </summary>
        static void Set(MOPSlotter mop, double bottom)
        {
            mop.ToolDiameter = new CBValue<double>(6);
            mop.ToolWidth = new CBValue<double>(3);
            mop.WidthOfSlot = new CBValue<double>(5);
            mop.CutIncrement = new CBValue<double>(2);
            mop.BottomOfSlot = new CBValue<double>(bottom);
        }

        static string GCode(MachineOp mop)
        {
            // Generating must open no message box; PreProcess's result is ignored here, so
            // PostProcess always runs, whereas the example program skips it when PreProcess
            // returns false.
            Assert.Empty(Boxes(mop.GenerateToolpaths));
            StringWriter text = new StringWriter();
            MachineOpToGCode gcode = new MachineOpToGCode(text);
            mop.PreProcess(gcode);
            mop.PostProcess(gcode);
            return text.ToString();
        }

        /// <summary>Signed distance from the 40 x 30 rectangle's edge, positive outside.</summary>
        static double Distance(Point3F p)
        {
            // For (45,15): dx = 5 and dy = -15, so the point is outside at distance 5. For
            // (20,10): dx = -20 and dy = -10, so it is inside and Max gives -10. For (43,34): dx =
            // 3 and dy = 4, so the distance is 5.
            double dx = Math.Max(-p.X, p.X - 40), dy = Math.Max(-p.Y, p.Y - 30);
            return dx > 0 || dy > 0 ? Math.Sqrt(Math.Pow(Math.Max(dx, 0), 2) + Math.Pow(Math.Max(dy, 0), 2)) : Math.Max(dx, dy);
        }

        [Fact]
        public void StartPutsSlotterIntoTheMenusAndOnceOntoTheToolbar()
        {
            Assert.Empty(Boxes(() => SlotterPlugin.InitPlugin(ui)));
            Toolbar().Items.Add(new ToolStripSeparator());
            ThisApplication.TopWindow.Show();
            // Show has already fired Load once; calling OnLoad again, after a separator was added
            // to the toolbar, checks that the Slotter button is not added a second time.
            typeof(Form).GetMethod("OnLoad", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(ThisApplication.TopWindow, new object[] { EventArgs.Empty });

            // A separator's Text is "", so the expected list places Slotter just before the first
            // separator.
            Assert.Equal(new[] { "Profile", "Pocket", "Slotter", "" }, ui.Menus.mnuMachining.DropDownItems.Cast<ToolStripItem>().Take(4).Select(i => i.Text));
            Assert.NotNull(ContextItem());
            Assert.Single(Toolbar().Items.Cast<ToolStripItem>(), item => item.ToolTipText == "Slotter");
            Find(ui.Menus.mnuPlugins.DropDownItems, "Slotter-About");
            // MOPSlotter must be in the serializer's extra types, or Save and Open could not write
            // or read the operation.
            Assert.Contains(typeof(MOPSlotter), CADFile.ExtraTypes);
        }

        [Theory]
        [InlineData("A B - C", 2)]
        [InlineData("A B", 1)]
        [InlineData("", -1)]
        public void SlotterGoesBeforeTheFirstSeparatorElseBeforeTheLastItem(string items, int index)
        {
            // Case "A B - C": Slotter lands before the separator at index 2. Case "A B": there is
            // no separator, so it goes before the last item at index 1. Empty menu: it is not
            // inserted at all, and FindIndex gives -1.
            ToolStripItemCollection machining = ui.Menus.mnuMachining.DropDownItems;
            machining.Clear();
            foreach (string text in items.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries))
            {
                machining.Add(text == "-" ? new ToolStripSeparator() : (ToolStripItem) new ToolStripMenuItem(text));
            }
            SlotterPlugin.InitPlugin(ui);
            Assert.Equal(index, machining.Cast<ToolStripItem>().ToList().FindIndex(item => item.Text == "Slotter"));
        }

        [Theory]
        [InlineData("menu")]
        [InlineData("context")]
        [InlineData("toolbar")]
        public void SlotterInsertsAnOperationOnTheSelection(string where)
        {
            MOPSlotter mop = Insert(where, Shape(Rect, 1), Shape("0,0 5,0 5,5", 2));
            // The ids follow the order of the selection, and the operation's name is what the
            // drawing tree shows for the selected node.
            Assert.Equal(new[] { 1, 2 }, mop.PrimitiveIds);
            Assert.Equal(ui.CADFileTree.SelectedNode.Text, mop.Name);
            Assert.True(ui.ActiveView.CADFile.Modified);
        }

        [Fact]
        public void SlotterWithNothingSelectedWarnsAndAddsNothing()
        {
            SlotterPlugin.InitPlugin(ui);
            // Exactly one warning box appears; no part is created and the drawing stays
            // unmodified.
            Assert.Single(Boxes(() => Find(ui.Menus.mnuMachining.DropDownItems, "Slotter").PerformClick()));
            Assert.Empty(ui.ActiveView.CADFile.Parts);
            Assert.False(ui.ActiveView.CADFile.Modified);
        }

        [Fact]
        public void AboutShowsTheBox()
        {
            SlotterPlugin.InitPlugin(ui);
            Assert.Equal(new[] { "About Slotter Plugin" }, Boxes(() => Find(ui.Menus.mnuPlugins.DropDownItems, "Slotter-About").PerformClick()));
        }

        [Theory]
        [InlineData(true)]
        [InlineData(false)]
        public void ToolpathsArePassesOutwardEachAtDescendingLevels(bool inside)
        {
            MOPSlotter mop = Insert("menu", Shape(Rect));
            Set(mop, -10);
            mop.InsideSlot = new CBValue<bool>(inside);
            string[] gcode = GCode(mop).Split(new[] { '\n' }, StringSplitOptions.RemoveEmptyEntries);

            List<Polyline> paths = mop.Toolpaths2.CutOrder.Select(i => mop.Toolpaths2.Toolpaths[i].Toolpath).ToList();
            // With top 0, bottom -10 and step 3, the levels are -3, -6, -9 and -10. Passes are 2
            // and 4, and then 5, capped at the slot width. 3 passes times 4 levels gives 12 paths.
            Assert.Equal(12, paths.Count);
            double side = inside ? 1 : -1;
            for (int k = 0; k < paths.Count; k++)
            {
                List<Point3F> points = paths[k].Points.Select(p => p.Point).ToList();
                // Paths go pass by pass, and each pass goes through all its levels downward: k / 4
                // picks the pass and k % 4 the level.
                double pass = new[] { 2.0, 4, 5 }[k / 4], level = new[] { -3.0, -6, -9, -10 }[k % 4];
                Assert.All(points, p => Assert.Equal(level, p.Z, 6));
                // Both ends lie 5 from the edge, inside when InsideSlot is true. The inner points
                // lie at pass - 3 with the same sign; for example, inside and pass 2 puts them 1
                // inside.
                Assert.Equal(-5 * side, Distance(points[0]), 3);
                Assert.Equal(-5 * side, Distance(points.Last()), 3);
                Assert.All(points.Skip(1).Take(points.Count - 2), p => Assert.Equal((pass - 3) * side, Distance(p), 3));
            }
            // Every point becomes exactly one G-code line, and the only G0 lines are one rapid per
            // path, in cut order, at that path's first Z.
            Assert.Equal(paths.Sum(p => p.Points.Count), gcode.Length);
            Assert.Equal(paths.Select(p => p.FirstPoint.Z),
                gcode.Where(line => line.StartsWith("G0")).Select(line => double.Parse(line.Substring(line.IndexOf('Z') + 1), CultureInfo.InvariantCulture)));
        }

        [Theory]
        [InlineData("ToolWidth", 0)]
        [InlineData("ToolClearance", 0)]
        [InlineData("CutIncrement", 0)]
        [InlineData("WidthOfSlot", 0)]
        [InlineData("CutOverlap", 1)]
        [InlineData("CutOverlap", -0.1)]
        public void CheckedSettersRefuseBadValues(string name, double bad)
        {
            MOPSlotter mop = new MOPSlotter();
            PropertyInfo property = typeof(MOPSlotter).GetProperty(name);
            // A valid 0.5 is set first, so that the refused value can be shown to leave the old
            // Value in place while the state becomes Error (neither Value nor Default).
            property.SetValue(mop, new CBValue<double>(0.5));
            property.SetValue(mop, new CBValue<double>(bad));

            CBValue<double> value = (CBValue<double>) property.GetValue(mop);
            Assert.False(value.IsValue || value.IsDefault);
            Assert.Equal(0.5, value.Value);
            Assert.Contains("must be", log.ToString());
        }

        [Fact]
        public void DefaultStateValueTakesTheParamsDefault()
        {
            // Assigning a default-state value through the setter makes the operation fill Cached,
            // here with 1.
            MOPSlotter mop = new MOPSlotter { CutIncrement = CBValue<double>.Default };
            Assert.True(mop.CutIncrement.IsDefault);
            Assert.Equal(1, mop.CutIncrement.Cached);
        }

        [Theory]
        [InlineData(Rect, -2, 0)] // tool width 3 is more than top 0 - bottom -2
        [InlineData("0,0 4,0 4,4 0,4", -10, 0)] // no room inside for the clearance offset
        [InlineData("0,0 20,0 20,7 26,7 26,0 46,0 46,20 26,20 26,13 20,13 20,20 0,20", -10, 12)] // the neck closes at the clearance offset only
        [InlineData("0,0 3,0 3,3 0,3", -10, 8, false)] // the last pass, 2 mm into the square, leaves nothing
        public void ShapeThatCannotBeCutWholeWarnsOnce(string shape, double bottom, int toolpaths, bool inside = true)
        {
            MOPSlotter mop = Insert("menu", Shape(shape));
            Set(mop, bottom);
            mop.InsideSlot = new CBValue<bool>(inside);
            // Each shape warns exactly once and keeps the toolpaths that could be made (0, 0, 12
            // and 8 for the four cases), and the status stays Valid.
            Assert.Single(Boxes(mop.GenerateToolpaths));
            Assert.Equal(toolpaths, mop.Toolpaths2.Toolpaths.Count);
            Assert.Equal(MachineOpStatus.Valid, mop.MachineOpStatus);
        }

        [Theory]
        [InlineData(typeof(MText), MachineOpStatus.Valid, 0, "I don't know what to do with a CamBam.CAD.MText")]
        [InlineData(typeof(Circle), MachineOpStatus.Error, 1, "InvalidCastException")]
        public void EntityThatIsNoPolylineMakesNoToolpath(Type type, MachineOpStatus status, int boxes, string logged)
        {
            Entity entity = (Entity) Activator.CreateInstance(type);
            entity.ID = 1;
            MOPSlotter mop = Insert("menu", entity);
            Set(mop, -10);
            // MText is logged as unknown with no box and a Valid status; Circle opens one box,
            // logs an InvalidCastException and sets Error.
            Assert.Equal(boxes, Boxes(mop.GenerateToolpaths).Count);
            Assert.Equal(status, mop.MachineOpStatus);
            Assert.Contains(logged, log.ToString());
        }

        [Fact]
        public void SavedOperationComesBackWithItsExplicitSettingsOnly()
        {
            MOPSlotter mop = Insert("menu", Shape(Rect));
            Set(mop, -10);
            string path = Path.GetTempFileName();
            ui.ActiveView.CADFile.Save(path);
            string xml = File.ReadAllText(path);
            // Only explicitly set values are written: CutIncrement appears, while ToolClearance
            // and InsideSlot, never set, are left out.
            Assert.Contains("<CutIncrement>2</CutIncrement>", xml);
            Assert.DoesNotContain("<ToolClearance", xml);
            Assert.DoesNotContain("<InsideSlot", xml);

            CADFile file = CADFile.Open(path);
            File.Delete(path);
            MOPSlotter back = (MOPSlotter) file.Parts.Single().MachineOps.Single();
            // Open reconnects each operation to its drawing and part. Equal G-code shows that the
            // missing settings regenerate to the same defaults.
            Assert.Same(file, back.CADFile);
            Assert.Same(file.Parts[0], back.Part);
            Assert.True(back.BottomOfSlot.IsValue);
            Assert.Equal(GCode(mop), GCode(back));
        }

        [Fact]
        public void CloneCutsLikeItsOriginal()
        {
            MOPSlotter mop = Insert("menu", Shape(Rect));
            Set(mop, -10);
            mop.TopOfSlot = new CBValue<double>(-1);
            mop.CutOverlap = new CBValue<double>(0.25);
            mop.ToolClearance = new CBValue<double>(1);
            mop.InsideSlot = new CBValue<bool>(false);
            // Extra explicit settings on top of Set must all survive Clone for the G-code to
            // match.
            Assert.Equal(GCode(mop), GCode(mop.Clone()));
        }
    }
}
