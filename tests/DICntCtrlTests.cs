/*
 * Checks DICntCtrl's layout and the traffic it sends to a ModuleSim running in the same process.
 * The sim listens on a free loopback port as module 01 with 8 DI channels. Every test builds a
 * panel through Open, which points a new CIO at that sim. It then drives inputs with Pulse or
 * through the panel's own controls. Assertions read the sim's public fields (commands, mask, ff,
 * tt, cc, counters) or child controls looked up by name.
 */
using System.Windows.Forms;
using LANNOTRA;
using Utility;
using Xunit;

//Mono's Windows Forms is not thread-safe
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class DICntCtrlTests
{
    /// <summary>
    /// xUnit makes a new class instance for each test, so every test gets its own sim, with fresh
    /// counters, mask and command log. Port 0 lets the system choose the port, and sim.Port reports
    /// the port actually chosen.
    /// </summary>
    private readonly ModuleSim sim = new ModuleSim(0, 1, 8);

    //Opens the panel for a CIO that reaches the in-process ModuleSim with 8 DI channels
    private DICntCtrl Open(int diCh, int aiCh = 0, int protocol = 0, bool offline = false)
    {
        CIO io = new CIO();
        io.port = sim.Port;
        // Must match the sim's address 01. Otherwise the sim stays silent and every command fails
        // after the 1 s receive timeout.
        io.netAddress = 1;
        io.useProtocol = protocol;
        io.module.diCh = diCh;
        io.module.aiCh = aiCh;
        return new DICntCtrl(io, offline, false);
    }

    private static Control Find(DICntCtrl ctrl, string name)
    {
        return ctrl.Controls[name];
    }

    /// <summary>
    /// Inputs start low, so each pulse gives one rising edge and one falling edge. The sim counts
    /// exactly one of them whatever the channel's mask bit is, so each pulse adds 1 to the counter.
    /// </summary>
    private void Pulse(int ch, int times)
    {
        for (int i = 0; i < times; i++)
        {
            sim.Input(ch + " 1");
            sim.Input(ch + " 0");
        }
    }

    [Fact]
    public void OneChannelSitsBesideTheLabelWithoutChannelLabel()
    {
        DICntCtrl ctrl = Open(1);
        Control lbCnt = Find(ctrl, "lbCnt");
        Assert.Equal(new System.Drawing.Point(lbCnt.Right, lbCnt.Top), Find(ctrl, "DICnt0").Location);
        Assert.Equal(4, ctrl.Controls.Count);
    }

    [Fact]
    public void EightChannelsLieInOneRow()
    {
        DICntCtrl ctrl = Open(8);
        for (int i = 1; i < 8; i++)
        {
            Assert.Equal(Find(ctrl, "DICnt0").Top, Find(ctrl, "DICnt" + i).Top);
            Assert.True(Find(ctrl, "DICnt" + i).Left > Find(ctrl, "DICnt" + (i - 1)).Left);
        }
        Assert.Equal(new System.Drawing.Point(20, 34), Find(ctrl, "cboCntEdge").Location);
    }

    [Fact]
    public void TwelveChannelsLieInRowsOfEightWithSelectorBesideTheLabel()
    {
        DICntCtrl ctrl = Open(12);
        Control lbCnt = Find(ctrl, "lbCnt");
        Assert.Equal(Find(ctrl, "DICnt0").Left, Find(ctrl, "DICnt8").Left);
        Assert.True(Find(ctrl, "DICnt8").Top > Find(ctrl, "Clr0").Bottom);
        Assert.Equal(Find(ctrl, "DICnt8").Top, Find(ctrl, "DICnt11").Top);
        Assert.Equal(new System.Drawing.Point(lbCnt.Right + 20, lbCnt.Top), Find(ctrl, "cboCntEdge").Location);
    }

    [Fact]
    public void SelectorIsHiddenForModuleWithAIChannels()
    {
        using (Form form = new Form())
        {
            DICntCtrl ctrl = Open(8, aiCh: 1);
            form.Controls.Add(ctrl);
            form.Show();
            // Visible reports the real state only once the parent form is shown. Hence the form
            // above.
            Assert.False(Find(ctrl, "cboCntEdge").Visible);
            Assert.True(Find(ctrl, "Clr0").Visible);
            // With AI channels present, opening the panel sends the module nothing, not even a
            // config read.
            Assert.Empty(sim.commands);
        }
    }

    [Theory]
    [InlineData(0, 0u, 0)]
    [InlineData(0, 0x80u, 1)]
    [InlineData(1, 0u, 0)]
    [InlineData(1, 0x80u, 1)]
    public void SelectorShowsTheModulesEdge(int protocol, uint mask, int index)
    {
        // The mask must be set before Open, because opening reads the edge. With protocol 0, mask
        // 0x80 makes the "C" reply carry FF 0x80 (bit 7 set). With protocol 1, the "E" reply gives
        // 00000080 directly. Both cases select index 1.
        sim.mask = mask;
        DICntCtrl ctrl = Open(8, protocol: protocol);
        Assert.Equal(index, ((ComboBox)Find(ctrl, "cboCntEdge")).SelectedIndex);
    }

    [Theory]
    [InlineData(0)]
    [InlineData(1)]
    public void EdgeSelectorWritesEveryChannelsEdgeAndOpeningWritesNothing(int protocol)
    {
        sim.ff = 0x05;
        ComboBox cboCntEdge = (ComboBox)Find(Open(8, protocol: protocol), "cboCntEdge");
        Assert.All(sim.commands, c => Assert.True(c == "$01C" || c == "$01E", c));

        cboCntEdge.SelectedIndex = 1;
        Assert.Equal(0xFFu, sim.mask);
        // Protocol 0 writes FF with bit 7 added: 0x05 becomes 0x85, and the sim derives mask
        // (1<<8)-1 = 0xFF from it. Protocol 1 writes the mask through "E" and leaves FF unchanged.
        Assert.Equal(protocol == 0 ? 0x85 : 0x05, sim.ff);

        cboCntEdge.SelectedIndex = 0;
        Assert.Equal(0u, sim.mask);
        Assert.Equal(0x05, sim.ff);
    }

    [Fact]
    public void EdgeChangeAfterAFailedConfigReadKeepsTTAndCC()
    {
        ComboBox cboCntEdge = (ComboBox)Find(Open(8), "cboCntEdge");
        //The module stops answering address 01, so the write and its read-back fail
        sim.address = 2;
        cboCntEdge.SelectedIndex = 1;
        sim.address = 1;
        cboCntEdge.SelectedIndex = 1;
        // 0x40 and 0x0A are the sim's starting tt and cc. The test asserts that no write replaced
        // them with bytes from the failed read.
        Assert.Equal(0x40, sim.tt);
        Assert.Equal(0x0A, sim.cc);
    }

    [Fact]
    public void UpdateCntShowsEachCountAndErrorForChannelsTheModuleLacks()
    {
        // Ten channels against a sim with eight. The sim answers R08 and R09 with "?01", which
        // lacks the leading "!", so the read fails.
        DICntCtrl ctrl = Open(10);
        Pulse(0, 1);
        Pulse(2, 3);
        ctrl.UpdateCnt();
        Assert.Equal("1", Find(ctrl, "DICnt0").Text);
        Assert.Equal("0", Find(ctrl, "DICnt1").Text);
        Assert.Equal("3", Find(ctrl, "DICnt2").Text);
        Assert.Equal("Error", Find(ctrl, "DICnt8").Text);
        Assert.Equal("Error", Find(ctrl, "DICnt9").Text);
    }

    [Fact]
    public void ClearZeroesOnlyItsCounter()
    {
        DICntCtrl ctrl = Open(8);
        Pulse(2, 2);
        Pulse(3, 5);
        ((Button)Find(ctrl, "Clr3")).PerformClick();
        // Clr3 sends X03, which zeroes counter 3 only. Counter 2 keeps its 2 pulses.
        Assert.Equal(0u, sim.counters[3]);
        Assert.Equal(2u, sim.counters[2]);
    }

    [Fact]
    public void OfflineReadsAndClearsSendNothing()
    {
        DICntCtrl ctrl = Open(8, offline: true);
        int sent = sim.commands.Count;
        Pulse(3, 2);
        ctrl.UpdateCnt();
        ((Button)Find(ctrl, "Clr3")).PerformClick();
        Assert.Equal(sent, sim.commands.Count);
        Assert.Equal(2u, sim.counters[3]);
        // Offline, the counter stays 2 in the sim while the panel keeps showing "0".
        Assert.Equal("0", Find(ctrl, "DICnt3").Text);
    }

    [Fact]
    public void ZeroChannelsRaisesInitDIFailure()
    {
        string raised = null;
        System.Action<string, string> handler = (message, title) => raised = title;
        EventCenter.Raised += handler;
        try
        {
            Open(0);
        }
        finally
        {
            // EventCenter.Raised is static, so the handler is removed even when Open throws. This
            // keeps it from firing in later tests.
            EventCenter.Raised -= handler;
        }
        // The expected title includes a trailing space.
        Assert.Equal("InitDI failed ", raised);
    }
}
