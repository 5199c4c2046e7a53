using System;
using System.Windows.Forms;
using LANNOTRA;
using Utility;

namespace Example
{
    /// <summary>
    /// Hosts one DICntCtrl for the module given on the command line and reads its counters each second
    /// </summary>
    static class Program
    {
        [STAThread]
        static void Main(string[] args)
        {
            if (args.Length < 4)
            {
                Console.WriteLine("usage: Example HOST PORT ADDRESS DI_CHANNELS [AI_CHANNELS [PROTOCOL [offline]]]");
                return;
            }
            CIO io = new CIO();
            io.host = args[0];
            io.port = int.Parse(args[1]);
            io.netAddress = Convert.ToInt32(args[2], 16);
            io.module.diCh = int.Parse(args[3]);
            if (args.Length > 4)
                io.module.aiCh = int.Parse(args[4]);
            if (args.Length > 5)
                io.useProtocol = int.Parse(args[5]);
            bool offline = args.Length > 6 && args[6] == "offline";

            EventCenter.Raised += (message, title) => MessageBox.Show(message, title);

            Form form = new Form();
            form.Text = "DI Counter " + args[2];
            //Mono's default font is too tall for the control's 21 pixel Clear buttons, which then show no text
            form.Font = new System.Drawing.Font(form.Font.FontFamily, 7.5f);
            DICntCtrl ctrl = new DICntCtrl(io, offline, false);
            form.Controls.Add(ctrl);
            form.ClientSize = ctrl.Size;

            Timer timer = new Timer();
            timer.Interval = 1000;
            timer.Tick += (sender, e) => ctrl.UpdateCnt();
            timer.Start();
            Application.Run(form);
        }
    }
}
