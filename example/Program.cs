// Plays the host program: starts its main window and loads the plug-in as the host does. With no
// arguments the window stays open; with IN OUT [Name=value ...] it opens the drawing IN, inserts a
// Slotter operation on all its entities when settings are given, prints the G-code of every
// operation in the drawing and saves it to OUT.
using System;
using System.ComponentModel;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CamBam;
using CamBam.CAD;
using CamBam.CAM;
using CamBam.UI;
using Slotter;

static class Program
{
    [STAThread]
    static void Main(string[] args)
    {
        CamBamUI ui = new CamBamUI();
        SlotterPlugin.InitPlugin(ui);
        if (args.Length < 2)
        {
            Application.Run(ThisApplication.TopWindow);
            return;
        }

        CADFile file = CADFile.Open(args[0]);
        ui.ActiveView.CADFile = file;
        if (args.Length > 2)
        {
            ui.ActiveView.SelectedEntities = file.Entities.ToArray();
            ui.Menus.mnuMachining.DropDownItems.Cast<ToolStripItem>().First(item => item.Text == "Slotter").PerformClick();
            foreach (MachineOp mop in ui.CADFileTree.SelectedMOPs)
            {
                foreach (string setting in args.Skip(2))
                {
                    // As the property grid does: a new explicit value through the property's setter.
                    string[] nameValue = setting.Split(new[] { '=' }, 2);
                    PropertyInfo property = mop.GetType().GetProperty(nameValue[0]);
                    object value = TypeDescriptor.GetConverter(property.PropertyType.GetGenericArguments()[0]).ConvertFromInvariantString(nameValue[1]);
                    property.SetValue(mop, Activator.CreateInstance(property.PropertyType, value));
                }
            }
        }

        MachineOpToGCode gcode = new MachineOpToGCode(Console.Out);
        foreach (MachineOp mop in file.Parts.SelectMany(part => part.MachineOps))
        {
            mop.GenerateToolpaths();
            if (mop.PreProcess(gcode))
            {
                mop.PostProcess(gcode);
            }
        }
        file.Save(args[1]);
    }
}
