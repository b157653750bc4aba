// A plain stand-in for the host program's main window, log and UI types, written from what the
// plug-in calls. It draws no drawing: the "CAD view" is an empty panel with the view's context menu.
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using CamBam.CAD;
using CamBam.CAM;
using CamBam.UI;

namespace CamBam
{
    public static class ThisApplication
    {
        public static Form TopWindow;

        /// <summary>The host's log, written to standard error.</summary>
        public static void AddLogMessage(string message)
        {
            Console.Error.WriteLine(message);
        }

        /// <summary>
        /// The level is ignored in this stub, so every message is written, whereas CamBam shows
        /// only messages within its configured logging level.
        /// </summary>
        public static void AddLogMessage(int level, string message)
        {
            AddLogMessage(message);
        }

        public static void AddLogMessage(string format, params object[] args)
        {
            AddLogMessage(string.Format(format, args));
        }

        public static void AddLogMessage(int level, string format, params object[] args)
        {
            AddLogMessage(string.Format(format, args));
        }

        public static void MsgBox(string message)
        {
            MessageBox.Show(message);
        }

        public static void HandleException(Exception ex)
        {
            AddLogMessage(ex.ToString());
        }
    }
}

namespace CamBam.Util
{
    public static class TextTranslation
    {
        /// <summary>
        /// This stub returns the text unchanged, whereas CamBam looks it up in the translations for
        /// the chosen interface language.
        /// </summary>
        public static string Translate(string text)
        {
            return text;
        }
    }
}

namespace CamBam.Util.Design
{
    public interface IIcon
    {
        Image ActiveIconImage { get; }
        string ActiveIconKey { get; }
        Image InactiveIconImage { get; }
        string InactiveIconKey { get; }
    }
}

namespace CamBam.UI
{
    public interface ICADView
    {
        CADFile CADFile { get; set; }
        object[] SelectedEntities { get; set; }
        CADFileTree DrawingTree { get; }
    }

    public class CADView : ICADView
    {
        public CADFile CADFile { get; set; }
        public object[] SelectedEntities { get; set; }
        public CADFileTree DrawingTree { get; set; }
    }

    public class CAMToolStrip : ToolStrip
    {
    }

    public class Menus
    {
        public ToolStripMenuItem mnuMachining = new ToolStripMenuItem("Machining");
        public ToolStripMenuItem mnuPlugins = new ToolStripMenuItem("Plugins");
    }

    public class ViewContextMenus
    {
        public ContextMenuStrip ViewContextMenu = new ContextMenuStrip();
    }

    /// <summary>The drawing tree: under Machining a node per part, under it a node per operation.</summary>
    public class CADFileTree : TreeView
    {
        public TreeNode Machining = new TreeNode("Machining");

        public CADFileTree()
        {
            Nodes.Add(Machining);
        }

        public List<MachineOp> SelectedMOPs
        {
            get
            {
                List<MachineOp> mops = new List<MachineOp>();
                if (SelectedNode != null && SelectedNode.Tag is MachineOp)
                {
                    mops.Add((MachineOp) SelectedNode.Tag);
                }
                return mops;
            }
        }

        public void ShowParts(CADFile file, MachineOp selected)
        {
            Machining.Nodes.Clear();
            foreach (CAMPart part in file.Parts)
            {
                TreeNode partNode = Machining.Nodes.Add(part.Name);
                partNode.Tag = part;
                foreach (MachineOp mop in part.MachineOps)
                {
                    TreeNode mopNode = partNode.Nodes.Add(mop.Name ?? mop.MOPTypeName);
                    mopNode.Tag = mop;
                    if (mop == selected)
                    {
                        SelectedNode = mopNode;
                    }
                }
            }
        }
    }

    public class CamBamUI
    {
        public static CamBamUI MainUI;

        public Menus Menus = new Menus();
        public ViewContextMenus ViewContextMenus = new ViewContextMenus();
        public CADFileTree CADFileTree = new CADFileTree();
        public ICADView ActiveView;

        /// <summary>Makes the main window and becomes the running host's UI.</summary>
        public CamBamUI()
        {
            MainUI = this;
            ActiveView = new CADView { CADFile = new CADFile(), SelectedEntities = new object[0], DrawingTree = CADFileTree };

            Menus.mnuMachining.DropDownItems.AddRange(new ToolStripItem[]
                { new ToolStripMenuItem("Profile"), new ToolStripMenuItem("Pocket"), new ToolStripSeparator(), new ToolStripMenuItem("Generate Toolpaths") });
            MenuStrip menuBar = new MenuStrip();
            menuBar.Items.AddRange(new ToolStripItem[] { Menus.mnuMachining, Menus.mnuPlugins });

            ToolStripMenuItem machine = new ToolStripMenuItem("Machine") { Name = "machineToolStripMenuItem" };
            machine.DropDownItems.AddRange(new ToolStripItem[]
                { new ToolStripMenuItem("Profile"), new ToolStripSeparator(), new ToolStripMenuItem("Generate Toolpaths") });
            ViewContextMenus.ViewContextMenu.Items.Add(machine);

            CAMToolStrip toolStrip = new CAMToolStrip();
            toolStrip.Items.Add(new ToolStripButton("Profile") { ToolTipText = "Profile" });
            ToolStripContainer container = new ToolStripContainer { Dock = DockStyle.Fill };
            container.TopToolStripPanel.Controls.Add(toolStrip);
            CADFileTree.Dock = DockStyle.Left;
            container.ContentPanel.Controls.Add(CADFileTree);
            container.ContentPanel.ContextMenuStrip = ViewContextMenus.ViewContextMenu;

            Form window = new Form { Text = "CAD/CAM host (stand-in)", Size = new Size(640, 480), MainMenuStrip = menuBar };
            window.Controls.Add(container);
            window.Controls.Add(menuBar);
            ThisApplication.TopWindow = window;
        }

        /// <summary>Adds the operation to its part and shows it, selected, in the drawing tree.</summary>
        public void InsertMOP(MachineOp mop)
        {
            mop.Part.MachineOps.Add(mop);
            CADFileTree.ShowParts(ActiveView.CADFile, mop);
        }
    }
}
