/*
 * Hooks the Slotter operation into the CamBam user interface. InitPlugin creates an instance whose
 * constructor adds Slotter entries to the Machining menu, the CAD view context menu and the
 * Plugins menu, and adds MOPSlotter to CADFile.ExtraTypes. A toolbar button is added only once the
 * main window raises Load. Each Slotter entry leads to InsertMOP, which builds a MOPSlotter from
 * the current selection and places it in the active part.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Xml.Serialization;

using CamBam;
using CamBam.CAD;
using CamBam.CAM;
using CamBam.Geom;
using CamBam.UI;
using System.Windows.Forms;

namespace Slotter
{
    public class SlotterPlugin
    {
        /// <summary>
        /// Menus are attached through this UI, and it inserts new operations; InsertMOP reads the
        /// active view from CamBamUI.MainUI instead.
        /// </summary>
        private CamBamUI ui;
        private Logger log = new CamBamLogger();

        // Constructor
        public SlotterPlugin() : this(CamBamUI.MainUI)
        {
        }

        public SlotterPlugin(CamBamUI ui)
        {
            this.ui = ui;
            AttachToUI();
        }

        private void AttachToUI()
        {
            // Add Menu to the machining menu
            ToolStripMenuItem mnu = new ToolStripMenuItem();
            mnu.Text = "Slotter";
            mnu.Image = Properties.Resources.Slotter1;
            mnu.Click += InsertMOP;
            // The entry goes in front of the first separator, or in front of the last item when no
            // earlier separator exists. An empty menu gets no entry.
            for (int i = 0; i < ui.Menus.mnuMachining.DropDownItems.Count; i++)
            {
                ToolStripItem ti = ui.Menus.mnuMachining.DropDownItems[i];
                if (ti is ToolStripSeparator || i == ui.Menus.mnuMachining.DropDownItems.Count - 1)
                {
                   ui.Menus.mnuMachining.DropDownItems.Insert(i, mnu);
                    break;
                }
            }

            // And add menu to the contextual menu in CAD view

            ToolStripMenuItem cmnu = new ToolStripMenuItem();
            cmnu.Text = "Slotter";
            cmnu.Image = Properties.Resources.Slotter1;
            cmnu.Click += InsertMOP;
            foreach (ToolStripItem toolStripItem in ui.ViewContextMenus.ViewContextMenu.Items)
            {
                // Only the first item named machineToolStripMenuItem gets the entry, placed by the
                // same separator rule.
                if (toolStripItem is ToolStripMenuItem && toolStripItem.Name == "machineToolStripMenuItem")
                {
                    ToolStripMenuItem topLevelMenu = (ToolStripMenuItem) toolStripItem;
                    for (int i = 0; i < topLevelMenu.DropDownItems.Count; i++)
                    {
                        if (topLevelMenu.DropDownItems[i] is ToolStripSeparator || i == topLevelMenu.DropDownItems.Count - 1)
                        {
                            topLevelMenu.DropDownItems.Insert(i, cmnu);
                            break;
                        }
                    }
                    break;
                }
            }


            // The toolbar button is deferred to the top window's Load event.
            ThisApplication.TopWindow.Load += new EventHandler(TopWindow_Load);



            // Register the Types that this plugin will use 
            if (CADFile.ExtraTypes == null)
            {
                // The list is created when none exists yet, and MOPSlotter is added so CADFile
                // serialization knows the type.
                CADFile.ExtraTypes = new List<Type>();
            }
            CADFile.ExtraTypes.Add(typeof(MOPSlotter));


            // Test Serializer

            try
            {
                // Serializes a fresh MOPSlotter into a discarded stream so that serialization
                // errors surface at load time as a message box.
                XmlSerializer mytest = new XmlSerializer(typeof(MOPSlotter));
                mytest.Serialize(new MemoryStream(), new MOPSlotter());
            }
            catch (Exception ex)
            {
                MessageBox.Show("Exception:\n" + ex.ToString());
            }


            // Menu to show dialog box about

            ToolStripMenuItem aboutmenu = new ToolStripMenuItem();
            aboutmenu.Text = "Slotter-About";
            aboutmenu.Click += new EventHandler(SlotterAbout_Click);
            // This about entry goes at the end of the Plugins menu.
            ui.Menus.mnuPlugins.DropDownItems.Add(aboutmenu);
        }

        public void SlotterAbout_Click(Object sender, EventArgs e)
        {
            // Shows the about text with Params.Version appended.
            MessageBox.Show("A CamBam plugin for cutting slots on profiled edges.\nCopyright 2017, Sam Sample (www.sample-author.example).\nReleased under GNU LPGL (www.gnu.org/licenses).\nVersion:" + Params.Version, "About Slotter Plugin");
        }

        private void TopWindow_Load(Object sender, EventArgs e)
        {
            Form topWindow = CamBam.ThisApplication.TopWindow;
            foreach (Control control in topWindow.Controls)
            {
                if (control is ToolStripContainer)
                {
                    ToolStripContainer toolStripContainer = (ToolStripContainer) control;
                    foreach (Control control2 in toolStripContainer.TopToolStripPanel.Controls)
                    {
                        if (control2 is CAMToolStrip)
                        {

                            CAMToolStrip toolStrip = control2 as CAMToolStrip;
                            foreach (ToolStripItem button in toolStrip.Items)
                            {
                                // A button whose tooltip already equals Params.ToolTipText means
                                // one was added before, so the handler returns without adding
                                // another.
                                if (Params.ToolTipText.Equals(button.ToolTipText))
                                {
                                    return;
                                }
                            }

                            ToolStripItem toolStripItem = toolStrip.Items.Add("");
                            toolStripItem.Image = Properties.Resources.Slotter1;
                            toolStripItem.Click += InsertMOP;
                            toolStripItem.ToolTipText = Params.ToolTipText;
                        }
                    }
                }
            }
        }

        public static void InitPlugin(CamBamUI ui)
        {
            // The instance is not stored; the menu and toolbar handlers keep it reachable through
            // their delegates.
            new SlotterPlugin(ui);
        }

        private void About(Object sender, EventArgs e)
        {
            ThisApplication.MsgBox(Params.about + " " + Params.Version);
        }


        void InsertMOP(Object sender, EventArgs e)
        {
            ICADView view = CamBamUI.MainUI.ActiveView;
            CADFile file = view.CADFile;
            Object[] sel = view.SelectedEntities;
            // At least one selected entity is required before an operation is created.
            if (sel.Count() < 1)
            {
                MessageBox.Show(CamBam.Util.TextTranslation.Translate("You must select 1 or more CAD entities."));
                return;
            }

            // Create the Machine Op
            MOPSlotter mop = new MOPSlotter(file, sel);

            // Install
            CAMPart part = view.CADFile.EnsureActivePart(true);
            // The operation is assigned to the part returned by EnsureActivePart before the UI
            // inserts it.
            mop.Part = part;
            ui.InsertMOP(mop);

            file.Modified = true;
            CamBamUI.MainUI.CADFileTree.Machining.Expand();
            // The tree is expanded to the active part's node. The child whose Tag is the new
            // operation supplies its display text as the operation's Name and is scrolled into
            // view.
            foreach (TreeNode child in view.DrawingTree.Machining.Nodes)
            {
                if (child.Tag == view.CADFile.ActivePart)
                {
                    child.Expand();
                    foreach (TreeNode mopNode in child.Nodes)
                    {
                        if (mopNode.Tag == mop)
                        {
                            mop.Name = mopNode.Text;
                            mopNode.EnsureVisible();
                            break;
                        }
                    }
                    break;
                }
            }


            foreach (MachineOp machineOp in CamBamUI.MainUI.CADFileTree.SelectedMOPs)
            {
                // Writes the name of each currently selected operation to the log.
                ThisApplication.AddLogMessage("SelectedMOPs: {0}", machineOp.Name);
            }
        }
    }
}
