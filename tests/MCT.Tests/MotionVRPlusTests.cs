/*
 * Runs MotionVR_Manager and SCN6_SocketCommunication against the rig's SCN6 server and checks what
 * that server logged. The first two tests go through the manager with the serial MotionVR side
 * disabled; the others drive the socket class directly, once against the server and once against a
 * local TCP listener that answers each read with two replies. Ended bounds every await to 10 s so
 * a hung call fails instead of blocking the run.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LorreNix.PlatformPackage;
using UnityEngine;
using Xunit;

public class MotionVRPlusTests : IDisposable
{
    /// <summary>
    /// No weight given, so the plates start at 0 kg.
    /// </summary>
    readonly DeviceRig _rig = new DeviceRig();

    public void Dispose()
    {
        Host.Reset();
        _rig.Dispose();
    }

    /// <summary>
    /// True only for exactly times entries of "order: DONE", so an order sent twice fails a count
    /// of one.
    /// </summary>
    bool Logged(string order, int times = 1) => Regex.Matches(_rig.Scn6Log, Regex.Escape(order + ": DONE")).Count == times;

    [Fact]
    public void ServerLaunchedGivenOrdersAndClosedOnQuit()
    {
        PlatformsConfiguration.path = Path.Combine(Host.DataPath, "platforms.cfg");
        PlatformsConfiguration.Singleton = null;
        var manager = new GameObject().AddComponent<MotionVR_Manager>();
        manager.motionVRUsage = MotionVR_Manager.Usage.Disabled;
        var controller = new GameObject().AddComponent<MotionVR_Controller>();
        controller.controlType = MotionVR_Controller.ControlType.Custom;
        // Surge 0.3 is expected to come out as MOVE_SCN6 -3000 after INIT_SCN6 COM9.
        controller.logicalModifiers = new LogicalModifiers(0, 0, 0, 0.3f);
        Assert.True(Host.RunUntil(() => Logged("INIT_SCN6 COM9") && Logged("MOVE_SCN6 -3000"), 15));
        Assert.Equal(State.Running, MotionVR_Manager.GetState_MotionVRPlus());

        manager.SetMotionVRPlusSpeed(10);
        manager.StopMotionVRPlusMove();
        // Speed 10 is logged as SET_SPEED_SCN6 3750.
        Assert.True(Host.RunUntil(() => Logged("SET_SPEED_SCN6 3750") && Logged("STOP_MOVE_SCN6"), 5));

        // an order the server cannot carry out: the failure makes the manager initialise again
        var scn6 = (SCN6_SocketCommunication)typeof(MotionVR_Manager).GetField("SCN6SocketCommunication", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        // "far" is no position, so the server answers ERROR; Task.Run keeps the send off the test
        // thread, which must go on running frames while it waits.
        Task.Run(() => scn6.SendData(SCN6_SocketCommunication.MessageType.MoveSCN6, "far"));
        Assert.True(Host.RunUntil(() => Logged("INIT_SCN6 COM9", 2) && MotionVR_Manager.GetState_MotionVRPlus() == State.Running, 5));
        Assert.Contains("MOVE_SCN6 far: ERROR", _rig.Scn6Log);

        Application.Quit();
        Assert.True(Host.RunUntil(() => Host.HasQuit, 10));
        // HOMING_MOVE_SCN6 then CLOSE_SERVER must be the last two entries of the log.
        Assert.Matches("HOMING_MOVE_SCN6: DONE.*\nCLOSE_SERVER: DONE.*\n$", _rig.Scn6Log);
    }

    [Fact]
    public void AfterAnEmergencyStopTheProgramStillQuits()
    {
        PlatformsConfiguration.path = Path.Combine(Host.DataPath, "platforms.cfg");
        PlatformsConfiguration.Singleton = null;
        new GameObject().AddComponent<MotionVR_Manager>().motionVRUsage = MotionVR_Manager.Usage.Disabled;
        new GameObject().AddComponent<MotionVR_Controller>();
        Assert.True(Host.RunUntil(() => MotionVR_Manager.GetState_MotionVRPlus() == State.Running, 15));
        // The emergency stop itself stops the move and closes the server; quitting afterwards
        // still has to finish within 5 s.
        MotionVR_Manager.SetEmergencyStop();
        Assert.True(Host.RunUntil(() => Logged("STOP_MOVE_SCN6") && Logged("CLOSE_SERVER"), 5));

        Application.Quit();
        Assert.True(Host.RunUntil(() => Host.HasQuit, 5));
    }

    static async Task<T> Ended<T>(Task<T> task)
    {
        // WhenAny returns whichever task ends first, so Same fails when the 10 s delay wins.
        Assert.Same(task, await Task.WhenAny(task, Task.Delay(10000))); // else it never ends
        return await task;
    }

    static Task<bool> Sent(SCN6_SocketCommunication scn6, string position) =>
        Ended(scn6.SendData(SCN6_SocketCommunication.MessageType.MoveSCN6, position));

    [Fact]
    public async Task AfterCloseOrALostServerSendsFailAndANewInitializationConnectsAgain()
    {
        var scn6 = new SCN6_SocketCommunication();
        // Initialize returns an empty string on success, and after Close a send gives false.
        Assert.Equal("", await Ended(scn6.Initialize(9)));
        Assert.Equal("", await Ended(scn6.Close()));
        Assert.False(await Sent(scn6, "-100"));

        // A second Initialize on the same object connects again.
        Assert.Equal("", await Ended(scn6.Initialize(9)));
        Assert.True(await Sent(scn6, "-200"));
        Assert.Contains("MOVE_SCN6 -200: DONE", _rig.Scn6Log);

        // the server gone, the failed send drops the socket: the next ones fail too, none hangs
        Assert.True(await Ended(scn6.SendData(SCN6_SocketCommunication.MessageType.CloseServer)));
        Assert.False(await Sent(scn6, "-300"));
        Assert.False(await Sent(scn6, "-400"));
        Assert.False(await Sent(scn6, "-500"));
    }

    [Fact]
    public async Task TwoRepliesInOneReadAnswerOneOrderEach()
    {
        // Port 0 lets the system pick a free port; the connected client is put into the private
        // _socket, so no Initialize is needed.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var client = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
        client.Connect(listener.LocalEndpoint);
        var server = listener.AcceptSocket();
        var scn6 = new SCN6_SocketCommunication();
        typeof(SCN6_SocketCommunication).GetField("_socket", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(scn6, client);
        _ = Task.Run(() =>
        {
            // Each received order gets "OK.DONE." in one write, so one read can hold both replies
            // and each Sent must still resolve true for its own order; the loop ends when Receive
            // returns 0 after the client closes.
            for (var buffer = new byte[128]; server.Receive(buffer) > 0;) server.Send(Encoding.ASCII.GetBytes("OK.DONE."));
        });

        Assert.True(await Sent(scn6, "-100"));
        Assert.True(await Sent(scn6, "-200"));
        client.Close();
        listener.Stop();
    }
}
