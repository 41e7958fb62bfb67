using System;
using System.Drawing;
using System.Windows.Forms;
using System.Xml;

namespace ElreVan.Policy.Server.Example
{
    /// <summary>
    /// Example: shows TargetControl and ScheduleControl on one form and, when it closes with OK,
    /// prints the chosen target and the schedule's XML. An argument is the DN of the scope of
    /// management that the target is chosen in.
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            TargetControl targetControl = new TargetControl();
            if (args.Length > 0)
                targetControl.Initialize(null, new Target(ConfigurationType.Computer, TargetType.OU, args[0]));
            ScheduleControl scheduleControl = new ScheduleControl();
            scheduleControl.Top = targetControl.Bottom;

            Button ok = new Button();
            ok.Text = "OK";
            ok.DialogResult = DialogResult.OK;
            ok.Location = new Point(290, scheduleControl.Bottom);
            Button cancel = new Button();
            cancel.Text = "Cancel";
            cancel.DialogResult = DialogResult.Cancel;
            cancel.Location = new Point(375, scheduleControl.Bottom);

            Form form = new Form();
            form.Text = "Assign a package";
            form.AcceptButton = ok;
            form.CancelButton = cancel;
            form.ClientSize = new Size(scheduleControl.Width, ok.Bottom + 10);
            form.Controls.AddRange(new Control[] { targetControl, scheduleControl, ok, cancel });

            if (form.ShowDialog() == DialogResult.OK)
            {
                Target target = targetControl.PackageTarget;
                Console.WriteLine("ConfType: {0}", target.ConfType);
                Console.WriteLine("Type: {0}", target.Type);
                Console.WriteLine("DN: {0}", target.DN);
                Console.WriteLine("FolderName: {0}", target.FolderName);
                Console.WriteLine(scheduleControl.MySchedule.GetXmlElement(new XmlDocument()).OuterXml);
            }
        }
    }
}
