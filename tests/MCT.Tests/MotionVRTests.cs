/*
 * Runs StaticVR and MotionVR managers against the rig, 10 kg per plate sensor, and checks the four
 * cylinder lengths the MotionVR device reports for each control type, factor preset and emergency
 * move. Reach polls the device output until its last cylinder line matches. The first test ends by
 * unplugging the port; the second checks that quitting with a manager never activated still
 * finishes.
 */
using System;
using System.Globalization;
using System.IO;
using System.IO.Ports;
using System.Linq;
using System.Reflection;
using LorreNix.PlatformPackage;
using UnityEngine;
using Xunit;

public class MotionVRTests : IDisposable
{
    readonly DeviceRig _rig = new DeviceRig(10);

    public void Dispose()
    {
        Host.Reset();
        _rig.Dispose();
    }

    // The cylinder lengths (mm) the device was last given reach these.
    bool Reach(params float[] mm)
    {
        return Host.RunUntil(() =>
        {
            string last = _rig.MotionVROutput.Split('\n').LastOrDefault(l => l.StartsWith("cylinders mm "));
            // Substring(13) drops the "cylinders mm " prefix; each length must be within 0.2 mm,
            // polled for up to 5 s.
            return last != null && last.Substring(13).Split(' ').Select((l, i) => Math.Abs(float.Parse(l, CultureInfo.InvariantCulture) - mm[i]) < 0.2f).All(ok => ok);
        }, 5);
    }

    [Fact]
    public void ControlTypesGiveTheirCylinderLengths()
    {
        PlatformsConfiguration.path = Path.Combine(Host.DataPath, "platforms.cfg");
        PlatformsConfiguration.Singleton = null;
        var plates = new GameObject().AddComponent<StaticVR_Manager>();
        // Both model settings take the sensor-centre distance as size and the rest of the sensor
        // area as space.
        plates.StaticVRModelSettings = plates.MotionVRModelSettings = new StaticVR_Manager.PlatformSetting { platformSize = PlatformDimensions.singleSensorsCenters, platformSpace = PlatformDimensions.sensorArea - PlatformDimensions.singleSensorsCenters };
        new GameObject().AddComponent<StaticVR_Controller>();
        var manager = new GameObject().AddComponent<MotionVR_Manager>();
        manager.motionVRPlusUsage = MotionVR_Manager.Usage.Disabled;
        var controller = new GameObject().AddComponent<MotionVR_Controller>();
        controller.controlType = MotionVR_Controller.ControlType.Custom;
        controller.logicalModifiers = new LogicalModifiers(1, 0, 0);
        // at 2 % speed, 5 s at rest, then at full speed; every frame with a right CRC
        Assert.True(Host.RunUntil(() => MotionVR_Manager.GetState_MotionVR() == State.Running && _rig.MotionVROutput.Contains("init speed 1.000"), 15));
        // The output must open with the slow init, all four cylinders at the 125 mm rest length,
        // then full speed.
        Assert.StartsWith("init speed 0.020\ncylinders mm 125.0 125.0 125.0 125.0\ninit speed 1.000\n", _rig.MotionVROutput);
        // factors 0.25: full pitch tilts 3 degrees
        Assert.True(Reach(106.5f, 106.5f, 143.5f, 143.5f));

        controller.controlType = MotionVR_Controller.ControlType.ManuallyControlled;
        Input.SetAxis("Horizontal", 1);
        Input.SetKey(KeyCode.KeypadPlus, true);
        // Horizontal axis 1 with KeypadPlus held raises two cylinders to 162.2 mm while the other
        // two stay near rest.
        Assert.True(Reach(125.3f, 162.2f, 162.2f, 125.3f));

        controller.controlType = MotionVR_Controller.ControlType.Flexible;
        _rig.SetWeights(true, 30, 30, 10, 10);
        _rig.SetWeights(false, 30, 30, 10, 10);
        Assert.True(Reach(115.8f, 115.8f, 134.2f, 134.2f)); // CoG y 0.5: half pitch

        controller.controlType = MotionVR_Controller.ControlType.Transform;
        controller.baseTransform = new GameObject().transform;
        controller.targetObject = new GameObject().transform;
        controller.targetObject.position = new Vector3(0, 0.03f, 0); // heave 0.4
        Assert.True(Reach(132.5f, 132.5f, 132.5f, 132.5f));

        // Preset 1 brings FactorGlobal and FactorRear to 1, so full pitch now reaches 196.9 and 50
        // mm instead of the 125 ± 18.5 mm seen at 0.25.
        MotionVR_Manager.SetFactorPreset(1);
        Assert.True(Host.RunUntil(() => MotionVR_Manager.FactorGlobal == 1 && MotionVR_Manager.FactorRear == 1, 5));
        controller.controlType = MotionVR_Controller.ControlType.Custom;
        controller.logicalModifiers = new LogicalModifiers(-1, 0, 0);
        Assert.True(Reach(196.9f, 196.9f, 50, 50));

        // After the emergency stop the new pitch is not followed: 0.3 s later the lengths are
        // unchanged.
        MotionVR_Manager.SetEmergencyStop();
        controller.logicalModifiers = new LogicalModifiers(1, 0, 0);
        Host.RunFor(0.3f);
        Assert.True(Reach(196.9f, 196.9f, 50, 50));
        // Emergency top and bottom still move all four cylinders, to 196.9 and then 50 mm.
        MotionVR_Manager.MoveToEmergencyTop();
        Assert.True(Reach(196.9f, 196.9f, 196.9f, 196.9f));
        MotionVR_Manager.MoveToEmergencyBottom();
        Assert.True(Reach(50, 50, 50, 50));
        Assert.DoesNotContain("bad frame", _rig.MotionVROutput);

        // unplugged, the port that no longer takes the frames is closed, not left held
        var port = (SerialPort)typeof(MotionVR_Manager).GetField("_serialPort_motionVR", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(manager);
        _rig.UnplugMotionVR();
        Assert.True(Host.RunUntil(() => !port.IsOpen, 5));
    }

    [Fact]
    public void WithNothingToShutDownTheProgramQuits()
    {
        PlatformsConfiguration.path = Path.Combine(Host.DataPath, "platforms.cfg");
        PlatformsConfiguration.Singleton = null;
        new GameObject().AddComponent<MotionVR_Manager>(); // never activated
        Application.Quit();
        Assert.True(Host.RunUntil(() => Host.HasQuit, 2));
        // Quitting writes platforms.cfg even though the manager was never activated.
        Assert.True(File.Exists(PlatformsConfiguration.path));
    }
}
