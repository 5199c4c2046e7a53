using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using Utility;
using Protocol;


namespace LANNOTRA
{
    /// <summary>
    /// Panel that shows one pulse counter per digital input channel of the module in gIO, each with
    /// its own Clear button and a shared falling/rising edge selector. When offline, reads and
    /// clears send nothing to the device.
    /// </summary>
    public class DICntCtrl : UserControl
    {
        public string assemName = String.Empty;
        public string assemVer = String.Empty;
        public string protoVer = String.Empty;

        private bool OffLineFlag = false;
        private CIO gIO;
        private Label[] lbDICh;
        private Label[] lbDICnt;
        private Button[] btnClr;
        private bool if32Bit = false;
        private bool has32BitDICnt = false;
        private Label lbCnt;
        private ComboBox cboCntEdge;
        private bool activated = false;

        //Designer generated code
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Creates the counter control for the given IO module
        /// </summary>
        public DICntCtrl(CIO io, bool ifOffline, bool hex32)
        {

            gIO = io;
            if32Bit = hex32;
            OffLineFlag = ifOffline;

            InitializeComponent();

            // The counters are laid out before the edge selector is loaded, because layouts with
            // more than 8 channels move cboCntEdge next to lbCnt.
            InitDI(gIO.module.diCh);
            //AI and AO modules do not allow the user to modify the CountEdge parameter.
            if (gIO.module.aiCh != 0 || gIO.module.aoCh != 0)
                cboCntEdge.Visible = false;
            else
                LoadCntEdgeUI();
            activated = true;
        }

        private void InitDI(int diCh)
        {
            try
            {
                int startX = 127;
                int nNumBoxWidth = 60;
                int nRowHeight = 90;
                int nBoxSeperation = 15;
                int nDICntLabelHeight = 18;

                lbDICh = new Label[diCh];
                lbDICnt = new Label[diCh];
                btnClr = new Button[diCh];

                int i;
                //Layout 1 Channel
                if (diCh == 1)
                {
                    i = 0;

                    //Create DICnt00 to the right of the DI Counter label
                    lbDICnt[i] = new Label();
                    lbDICnt[i].Width = nNumBoxWidth;
                    lbDICnt[i].Height = nDICntLabelHeight;
                    lbDICnt[i].BackColor = System.Drawing.Color.Aqua;
                    lbDICnt[i].Name = "DICnt" + i;
                    lbDICnt[i].Text = "0";
                    lbDICnt[i].ForeColor = System.Drawing.Color.White;
                    lbDICnt[i].BackColor = System.Drawing.Color.DimGray;

                    // With one channel the count sits on the same line as lbCnt, and no channel
                    // label is created.
                    lbDICnt[i].Location = new System.Drawing.Point(lbCnt.Left + lbCnt.Width, lbCnt.Top);
                    this.Controls.Add(lbDICnt[i]);

                    //Create a single Clr button to the right of the counter
                    btnClr[i] = new Button();
                    btnClr[i].Width = nNumBoxWidth;
                    btnClr[i].Height = nDICntLabelHeight + 3;
                    btnClr[i].Name = "Clr" + i;
                    btnClr[i].Text = "Clear";

                    btnClr[i].Location = new System.Drawing.Point(lbDICnt[i].Left + lbDICnt[i].Width + 5, lbDICnt[i].Top);
                    btnClr[i].Click += new EventHandler(this.ClrCntButtonHandler);
                    this.Controls.Add(btnClr[i]);
                }
                //Up to 8 DICounters, list them all across in one row with a Clear button below each
                else if (diCh > 1 && diCh <= 8)
                {
                    for (i = 0; i < diCh; i++)
                    {
                        //Create DICh_00 label above DICnt00
                        lbDICh[i] = new Label();
                        lbDICh[i].Width = nNumBoxWidth;
                        lbDICh[i].Height = nDICntLabelHeight;
                        lbDICh[i].Text = "CH: " + i.ToString("D2");

                        //Next or first row
                        lbDICh[i].Location = new System.Drawing.Point(startX + (i % 8) * (lbDICh[i].Width + nBoxSeperation), lbCnt.Top);
                        this.Controls.Add(lbDICh[i]);

                        //Create DI_Cnt01 in one row below DI_DICh01
                        lbDICnt[i] = new Label();
                        lbDICnt[i].Width = nNumBoxWidth;
                        lbDICnt[i].Height = nDICntLabelHeight;
                        lbDICnt[i].BackColor = System.Drawing.Color.Aqua;
                        lbDICnt[i].Name = "DICnt" + i;
                        lbDICnt[i].Text = "0";
                        lbDICnt[i].ForeColor = System.Drawing.Color.White;
                        lbDICnt[i].BackColor = System.Drawing.Color.DimGray;

                        lbDICnt[i].Location = new System.Drawing.Point(lbDICh[i].Left, lbDICh[i].Top + lbDICh[i].Height + 5);
                        this.Controls.Add(lbDICnt[i]);

                        //Create a Clr button below the individual counter
                        btnClr[i] = new Button();
                        btnClr[i].Width = nNumBoxWidth;
                        btnClr[i].Height = nDICntLabelHeight + 3;
                        btnClr[i].Name = "Clr" + i;
                        btnClr[i].Text = "Clear";

                        btnClr[i].Location = new System.Drawing.Point(lbDICnt[i].Left, lbDICnt[i].Top + lbDICnt[i].Height + 10);
                        btnClr[i].Click += new EventHandler(this.ClrCntButtonHandler);
                        this.Controls.Add(btnClr[i]);
                    }
                }
                else
                {
                    //Lay out the counters in rows of 8 below the labels.
                    //Position cboCntEdge comboBox near the labels, which are roughly in position established by the form layout designer.
                    cboCntEdge.Left = lbCnt.Left + lbCnt.Width + 20;
                    cboCntEdge.Top = lbCnt.Top;

                    for (i = 0; i < diCh; i++)
                    {
                        //Create DICh_00 label above DICnt00
                        lbDICh[i] = new Label();
                        lbDICh[i].Width = nNumBoxWidth;
                        lbDICh[i].Height = nDICntLabelHeight;
                        lbDICh[i].Text = "CH: " + i.ToString("D2");

                        //Next or first row
                        lbDICh[i].Location = new System.Drawing.Point(20 + (i % 8) * (lbDICh[i].Width + nBoxSeperation), lbCnt.Top + lbCnt.Height + 10 + (i / 8) * nRowHeight);
                        this.Controls.Add(lbDICh[i]);

                        //Create DICnt00 in one row below DI_DICh01
                        lbDICnt[i] = new Label();
                        lbDICnt[i].Width = nNumBoxWidth;
                        lbDICnt[i].Height = nDICntLabelHeight;
                        lbDICnt[i].BackColor = System.Drawing.Color.Aqua;
                        lbDICnt[i].Name = "DICnt" + i;
                        lbDICnt[i].Text = "0";
                        lbDICnt[i].ForeColor = System.Drawing.Color.White;
                        lbDICnt[i].BackColor = System.Drawing.Color.DimGray;

                        // The row offset uses lbDICh[0], so every row keeps the same spacing below
                        // its channel labels.
                        lbDICnt[i].Location = new System.Drawing.Point(20 + (i % 8) * (lbDICh[i].Width + nBoxSeperation), lbDICh[0].Top + lbDICh[0].Height + 5 + (i / 8) * nRowHeight);
                        this.Controls.Add(lbDICnt[i]);

                        //Create a Clr0 button below the individual counter for each channel
                        btnClr[i] = new Button();
                        btnClr[i].Width = nNumBoxWidth;
                        btnClr[i].Height = nDICntLabelHeight + 3;
                        btnClr[i].Name = "Clr" + i;
                        btnClr[i].Text = "Clear";

                        btnClr[i].Location = new System.Drawing.Point(20 + (i % 8) * (btnClr[i].Width + nBoxSeperation), lbDICnt[0].Top + lbDICh[0].Height + 10 + (i / 8) * nRowHeight);
                        this.Controls.Add(btnClr[i]);
                        btnClr[i].Click += new EventHandler(this.ClrCntButtonHandler);
                    }
                }

                //Exact the height of the DICnt Control based on the individual control positions
                this.Height = btnClr[diCh - 1].Top + btnClr[diCh - 1].Height + 10;

                //To hide the fact that we have no form layout designer for user controls, add 80 arbitrarily to the width of the widest row. 
                if (diCh > 8)
                    this.Width = btnClr[7].Left + btnClr[7].Width + 80;
                else
                    this.Width = btnClr[diCh - 1].Left + btnClr[diCh - 1].Width + 80;
            }
            catch (Exception e)
            {
                EventCenter.Raise(e.Message, "InitDI failed ");
            }
        }

        //Clears the counter whose channel number follows "Clr" in the button name
        private void ClrCntButtonHandler(object sender, EventArgs e)
        {
            short status = 0;
            short chIndex = 0;

            // The channel index comes from the button name, which is "Clr" followed by the index,
            // so "Clr12" gives 12. Renaming the buttons in InitDI breaks this lookup.
            chIndex = Convert.ToInt16(((Button)sender).Name.Substring(3));
            status = ClearDICnt(chIndex);
            if (status == 0)
                ReadDICnt(chIndex);
            else
                EventCenter.Raise("Counter " + chIndex + " was not cleared", "ClearDICnt failed ");
        }

        public void UpdateCnt()
        {
            //Read every counter channel
            for (int i = 0; i < gIO.module.diCh; i++)
                ReadDICnt(i);
        }

        /// <summary>
        ///  read DIO counter
        /// </summary>
        /// <param name="chIndex">channel index</param>
        private short ReadDICnt(int chIndex)
        {
            short status = 0;
            uint cnt = 0;
            CmdDebug cmdDebug = new CmdDebug("ReadDICnt");

            //Don't perform read if offlineflag is set...
            if (!this.OffLineFlag)
            {
                status = DIOProtocol.ReadDICnt(gIO, ref cmdDebug, chIndex, ref cnt);
                if (status == 0)
                {
                    // A status of 0 means the read succeeded. Any other value shows "Error" in
                    // place of the count.
                    this.lbDICnt[chIndex].Text = cnt.ToString();
                }
                else
                {
                    this.lbDICnt[chIndex].Text = "Error";
                }
            }
            return status;
        }

        /// <summary>
        ///  Clear DIO counter
        /// </summary>
        /// <param name="chIndex">channel index</param>
        private short ClearDICnt(int chIndex)
        {
            short status = 0;
            CmdDebug cmdDebug = new CmdDebug("ClearDICnt");

            // When offline nothing is sent and 0 is returned.
            if (!OffLineFlag)
            {
                status = DIOProtocol.ClearDICnt(gIO, ref cmdDebug, chIndex);
            }
            return status;
        }

        private void LoadCntEdgeUI()
        {
            // A failed read changes none of these, so the cached config is kept.
            byte CC = gIO.CC;
            byte TT = gIO.TT;
            byte FF = gIO.FF;

            CmdDebug cmdDebug = new CmdDebug("GetCountEdge");
            uint edge = 0;

            //The newer protocols (full IO access with three return bytes) require a new method for getting and setting whether or not the IO is falling or rising.
            //Leave the DAQ2501/2005 remains unchanged for now and go with the older protocol.
            if (gIO.useProtocol < 1)
            {
                Protocol.GetModuleConfig(gIO, ref cmdDebug, ref TT, ref CC, ref FF);

                // The config bytes are cached in gIO so that a later edge change can write TT and
                // CC back unchanged and alter only bit 7 of FF.
                gIO.FF = FF;
                gIO.TT = TT;
                gIO.CC = CC;
                // Bit 7 of FF holds the count edge. When it is clear the edge is Falling (index
                // 0), and when it is set the edge is Rising (index 1).
                if ((FF & 0x80) == 0)
                {
                    this.cboCntEdge.SelectedIndex = 0;
                }
                else
                {
                    for (int i = 0; i < gIO.module.diCh; i++)
                        this.cboCntEdge.SelectedIndex = 1;
                }
            }
            else
            {
                DIOProtocol.Get_DICnt_Edge(gIO, ref cmdDebug, ref edge);
                // Zero means Falling Edge, and any nonzero mask means Rising Edge.
                if (edge == 0)
                    this.cboCntEdge.SelectedIndex = 0;
                else
                    this.cboCntEdge.SelectedIndex = 1;
            }
        }

        //Writes the current edge mask to IO
        private void UpdateCntEdgeUI(uint edge)
        {
            byte CC;
            byte TT;
            byte FF;

            CmdDebug cmdDebug = new CmdDebug("SetCountEdge");
            short status;

            //The newer protocols (full IO access with three return bytes) require a new method for getting and setting whether or not the IO is falling or rising.
            //Leave the DAQ2501/2005 remains unchanged for now and go with the older protocol.
            if (gIO.useProtocol < 1)
            {
                // Only bit 7 is changed and the other FF bits are kept from the cached value, so
                // LoadCntEdgeUI must have filled gIO.FF before this runs.
                if (edge == 0)
                    FF = (byte)(gIO.FF & 0x7F);
                else
                    FF = (byte)(gIO.FF | 0x80);

                status = Protocol.SetModuleConfig(gIO, ref cmdDebug, (byte)gIO.netAddress, gIO.TT, gIO.CC, FF);
                //TT and CC do not change, only FF does.

                LoadCntEdgeUI();
            }
            else
            {
                // With this protocol the edge is written without a read-back.
                DIOProtocol.Set_DICnt_Edge(gIO, ref cmdDebug, edge);
            }
        }

        //Changes the edge option for counters.
        private void cboCntEdge_SelectedIndexChanged(object sender, EventArgs e)
        {
            // activated stays false while the edge is being written and the combo box may be
            // reloaded, and while the constructor loads it, so that loading writes nothing.
            if (!activated)
                return;
            activated = false;
            uint edge = 0;

            // A mask with one bit set per DI channel, used when all counters count on the rising
            // edge.
            byte[] val = new byte[gIO.module.diCh];
            for (int i = 0; i < gIO.module.diCh; i++)
                val[i] = 1;

            if (cboCntEdge.SelectedIndex == 0)
                edge = 0;
            else
                edge = Utility.BitToLong(val, gIO.module.diCh);

            //Falling Edge writes 0, Rising Edge the mask of all DI channels
            UpdateCntEdgeUI(edge);
            activated = true;
        }

        /// <summary> 
        /// Clean up any resources being used.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        //Designer generated code
        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lbCnt = new System.Windows.Forms.Label();
            this.cboCntEdge = new ComboBox();
            this.SuspendLayout();
            // 
            // lbCnt
            // 
            this.lbCnt.Location = new System.Drawing.Point(20, 10);
            this.lbCnt.Name = "lbCnt";
            this.lbCnt.Size = new System.Drawing.Size(83, 19);
            this.lbCnt.Text = "DI Counter";

            this.cboCntEdge.Items.Add("Falling Edge");
            this.cboCntEdge.Items.Add("Rising Edge");
            this.cboCntEdge.Location = new System.Drawing.Point(20, 34);
            this.cboCntEdge.Name = "cboCntEdge";
            this.cboCntEdge.Size = new System.Drawing.Size(95, 23);
            this.cboCntEdge.TabIndex = 1;
            this.cboCntEdge.SelectedIndexChanged += new EventHandler(this.cboCntEdge_SelectedIndexChanged);
            // 
            // DICntCtrl
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(96F, 96F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Dpi;
            this.Controls.Add(this.cboCntEdge);
            this.Controls.Add(this.lbCnt);
            this.Name = "DICntCtrl";
            this.Size = new System.Drawing.Size(503, 284);
            this.ResumeLayout(false);

        }
        #endregion
    }
}
