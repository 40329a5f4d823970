/*
 * Drives StaticVR_Manager and StaticVR_Controller against a DeviceRig of simulated plates. It
 * checks weights per flag, several CoG variants, taring to the platforms config file and the
 * inconsistent-weight flag. Scene builds the manager with plate sizes from PlatformDimensions and
 * waits for the Running state. Readings arrive over frames, so the assertions poll with RunUntil
 * and compare within a tolerance. A second Scene after Reset reloads the saved tare.
 */
using System;
using System.IO;
using LorreNix.PlatformPackage;
using UnityEngine;
using Xunit;

public class StaticVRTests : IDisposable
{
    readonly DeviceRig _rig = new DeviceRig(10);

    public void Dispose()
    {
        Host.Reset();
        _rig.Dispose();
    }

    // The plates as the scene has them (22 x 42 cm between a plate's sensors, 52 cm across both plates' sensors).
    static void Scene()
    {
        // Cleared so that each Scene call starts without the configuration left by an earlier one.
        PlatformsConfiguration.Singleton = null;
        var manager = new GameObject().AddComponent<StaticVR_Manager>();
        manager.StaticVRModelSettings = manager.MotionVRModelSettings = new StaticVR_Manager.PlatformSetting { platformSize = PlatformDimensions.singleSensorsCenters, platformSpace = PlatformDimensions.sensorArea - PlatformDimensions.singleSensorsCenters };
        new GameObject().AddComponent<StaticVR_Controller>();
        Assert.True(Host.RunUntil(() => StaticVR_Manager.GetState() == State.Running, 15));
    }

    /// <summary>
    /// Weights match within half a kilogram, CoG coordinates within 0.01.
    /// </summary>
    static bool Near(float value, float kg) => Math.Abs(value - kg) < 0.5f;

    static bool Near(Vector2 cog, float x, float y) => Math.Abs(cog.x - x) < 0.01f && Math.Abs(cog.y - y) < 0.01f;

    [Fact]
    public void PlatesFoundByNameGiveWeightsCoGAndTare()
    {
        PlatformsConfiguration.path = Path.Combine(Host.DataPath, "platforms.cfg");
        Scene();
        // The rig's starting load reads as 80 kg in total with a centred CoG.
        Assert.True(Host.RunUntil(() => Near(StaticVR_Manager.GetWeight(WeightFlag.Total), 80) && Near(StaticVR_Manager.GetCoG(), 0, 0), 5));

        _rig.SetWeights(true, 30, 30, 10, 10);
        // Each plate now carries 80 kg; the first two values of each call sum to the 100 kg front
        // load, leaving 60 at the rear.
        _rig.SetWeights(false, 10, 30, 10, 30);
        // x: between the plates' centres by their loads; y: as on one plate
        Assert.True(Host.RunUntil(() => Near(StaticVR_Manager.GetCoG(), 0.1058f, 0.25f) && Near(StaticVR_Manager.GetWeight(WeightFlag.Front), 100), 5));
        // Gives the smoothed values time to settle before the exact reads below.
        Host.RunFor(0.3f);
        Assert.True(Near(StaticVR_Manager.GetWeight(WeightFlag.Rear), 60) && Near(StaticVR_Manager.GetWeight(WeightFlag.Left), 80));
        // Each plate's raw CoG is computed on that plate alone.
        Assert.True(Near(StaticVR_Manager.GetRawLeftCoG(), 0, 0.5f) && Near(StaticVR_Manager.GetRawRightCoG(), 0.5f, 0));
        Assert.True(Near(StaticVR_Manager.GetRealCoG(), 0.1058f, 0.25f) && Near(StaticVR_Manager.GetClampedCoG(), 0.1058f, 0.25f));
        Assert.True(Near(StaticVR_Manager.GetSmoothCoG(), 0.1058f, 0.25f));
        Assert.False(StaticVR_Manager.InconsistantWeight());

        StaticVR_Controller.Instance.Tare();
        Assert.True(File.Exists(PlatformsConfiguration.path));
        _rig.SetWeights(true, 20, 80, 10, 10); // -10 and +50 kg from the tare
        // Against the tare, the left plate's raw CoG reaches 1.5 on x; its clamped version stops
        // at 1.
        Assert.True(Host.RunUntil(() => Near(StaticVR_Manager.GetRawLeftCoG(), 1.5f, 1), 5));
        Assert.True(Near(StaticVR_Manager.GetClampedRawLeftCoG(), 1, 1));
        _rig.SetWeights(true, 0, 0, 0, 0); // 80 kg under the tare
        // A plate reading 80 kg under its tare makes the weight inconsistent.
        Assert.True(Host.RunUntil(StaticVR_Manager.InconsistantWeight, 5));

        Host.Reset();
        Scene();
        // The reloaded tare still subtracts 80 kg from each plate: the emptied left plate reads
        // -80 and the right reads 0.
        Assert.True(Host.RunUntil(() => Near(StaticVR_Manager.GetWeight(WeightFlag.Left), -80) && Near(StaticVR_Manager.GetWeight(WeightFlag.Right), 0), 5));
    }
}
