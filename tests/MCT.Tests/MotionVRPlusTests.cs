using System;
using System.IO;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using LorreNix.PlatformPackage;
using UnityEngine;
using Xunit;

public class MotionVRPlusTests : IDisposable
{
    readonly DeviceRig _rig = new DeviceRig();

    public void Dispose()
    {
        Host.Reset();
        _rig.Dispose();
    }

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
        controller.logicalModifiers = new LogicalModifiers(0, 0, 0, 0.3f);
        Assert.True(Host.RunUntil(() => Logged("INIT_SCN6 COM9") && Logged("MOVE_SCN6 -3000"), 15));
        Assert.Equal(State.Running, MotionVR_Manager.GetState_MotionVRPlus());

        manager.SetMotionVRPlusSpeed(10);
        manager.StopMotionVRPlusMove();
        Assert.True(Host.RunUntil(() => Logged("SET_SPEED_SCN6 3750") && Logged("STOP_MOVE_SCN6"), 5));

        // an order the server cannot carry out: the failure makes the manager initialise again
        var scn6 = (SCN6_SocketCommunication)typeof(MotionVR_Manager).GetField("SCN6SocketCommunication", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        Task.Run(() => scn6.SendData(SCN6_SocketCommunication.MessageType.MoveSCN6, "far"));
        Assert.True(Host.RunUntil(() => Logged("INIT_SCN6 COM9", 2) && MotionVR_Manager.GetState_MotionVRPlus() == State.Running, 5));
        Assert.Contains("MOVE_SCN6 far: ERROR", _rig.Scn6Log);

        Application.Quit();
        Assert.True(Host.RunUntil(() => Host.HasQuit, 10));
        Assert.Matches("HOMING_MOVE_SCN6: DONE.*\nCLOSE_SERVER: DONE.*\n$", _rig.Scn6Log);
    }
}
