/*
 * Each test builds a DeviceRig, points PlatformsConfiguration at its data folder, loads scene 1
 * and runs one frame before taking the state machine's SharedData. Buttons are driven by name,
 * progress is polled with Host.RunUntil against time limits, and results are read from Variables,
 * the result table and the SCN6 log. Dispose resets Host before disposing the rig, so the scene
 * goes before its devices do.
 */
using System;
using System.Diagnostics;
using System.IO;
using LorreNix.PlatformPackage;
using MCT;
using MCT.StateMachine;
using MCT.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;
using Object = UnityEngine.Object;

// The player's MCT scene against the device stand-ins (10 kg on each plate sensor): a trial from the Start click,
// then the flow between trials (validate, redo, interruption, autovalidation, the last trial to End) and the quit once it is left.
public class MCTFlowTests : IDisposable
{
    /// <summary>
    /// Field initialisers run before the constructor body, so Host.DataPath already names the rig's
    /// run folder when the configuration path is built from it.
    /// </summary>
    readonly DeviceRig _rig = new DeviceRig(10);
    readonly SharedData _data;

    public MCTFlowTests()
    {
        // Clearing the singleton makes the scene load its configuration again from the new path.
        PlatformsConfiguration.Singleton = null;
        PlatformsConfiguration.path = Path.Combine(Host.DataPath, "platforms.cfg");
        Scenes.Register();
        Host.LoadScene(1);
        Host.Frame(.02f);
        _data = Object.FindObjectOfType<MCTStateMachine>().SharedData;
    }

    public void Dispose()
    {
        Host.Reset();
        _rig.Dispose();
    }

    static bool Shown(string name) => GameObject.Find(name) != null;

    static void Click(string name)
    {
        GameObject.Find(name).GetComponent<Button>().onClick.Invoke();
        Host.RunFor(.1f);
    }

    /// <summary>
    /// The state machine keeps its current state in a private field, read here by reflection.
    /// </summary>
    static object State => typeof(MCTStateMachine).GetField("_state", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance).GetValue(Object.FindObjectOfType<MCTStateMachine>());

    /// <summary>
    /// Fifth cell of the first result row, compared below with the first result's weight symmetry.
    /// </summary>
    static string SymmetryCell => Object.FindObjectOfType<ResultTabular>().Rows[0].Cells[4].text;

    [Fact]
    public void StartRunsATrialToTheValidationPopupWithItsResultShown()
    {
        // 5 kg on each right sensor against 10 kg on the left leaves the weight uneven, so the
        // symmetry popup stays up and progress holds at 0.
        _rig.SetWeights(false, 5, 5, 5, 5);
        Click("StartTestButton");
        Assert.True(Host.RunUntil(() => Shown("WeightSymmetryPopup"), 20));
        Host.RunFor(1);
        Assert.Equal(0, _data.CircularProgressIndicator.Progress);

        _rig.SetWeights(false, 10, 10, 10, 10);
        var held = Stopwatch.StartNew();
        Assert.True(Host.RunUntil(() => !Shown("WeightSymmetryPopup"), 6));
        // Even weights must be held for 3 to 5 s before the popup closes and the trial goes on.
        Assert.InRange(held.Elapsed.TotalSeconds, 3, 5);
        Assert.True(Shown("InterruptionButton") && !Shown("StartTestButton"));

        Assert.True(Host.RunUntil(() => Shown("ValidationPopup"), 8));
        // A MOVE_SCN6 to a negative position answered DONE shows the platform was driven during
        // the trial.
        Assert.Matches(@"\nMOVE_SCN6 -\d+: DONE", _rig.Scn6Log);
        var result = Variables.Instance.GetResult(0, 0);
        Assert.Equal(result.WeightSymmetry.ToString("F2"), SymmetryCell);
        Assert.Equal(StatusChanger.StatusTypes.Done, _data.UIConditions[0].StatusChangers[0].Status);
        Assert.Equal("Next: Small forward translation, trial 2", GameObject.Find("NextTranslation").GetComponent<Text>().text);
        // The trial's trace stays on its condition's graph: the left COP centred all along, from its first point
        var trace = _data.UIConditions[0].UILineRendererDrawerLinkLeft.Graph.Points;
        Assert.True(trace.Length > 10);
        // With equal weights on the left plate its COP stays at 0.5 on the graph.
        Assert.All(trace, p => Assert.Equal(.5, p.y, 2));

        Click("Validation_Validate");
        Assert.False(Shown("ValidationPopup"));
        Assert.Equal(1, _data.CurrentTrialIndex);
        Assert.Equal(StatusChanger.StatusTypes.Current, _data.UIConditions[0].StatusChangers[1].Status);
    }

    [Fact]
    public void RedoTakesTheResultOutAndAnInterruptionRedoesOrQuitsToTheMenu()
    {
        Click("StartTestButton");
        Assert.True(Host.RunUntil(() => Shown("ValidationPopup"), 30));
        // Redo drops the stored result and blanks its table cell before the trial runs again.
        Click("Validation_Redo");
        Assert.Null(Variables.Instance.GetResult(0, 0));
        Assert.Equal("-", SymmetryCell);

        Assert.True(Host.RunUntil(() => Shown("InterruptionButton"), 10));
        Click("InterruptionButton");
        Assert.True(Shown("InterruptionPopup"));
        Click("Interruption_Redo");
        Assert.True(Host.RunUntil(() => Shown("InterruptionButton"), 10));
        Assert.Equal(0, _data.CurrentTrialIndex);

        // interrupted in its stabilization, the trial keeps no result and is not done
        Assert.True(Host.RunUntil(() => State is PatientStabilization, 10));
        Click("InterruptionButton");
        Assert.Null(Variables.Instance.GetResult(0, 0));
        Assert.Equal(StatusChanger.StatusTypes.Current, _data.UIConditions[0].StatusChangers[0].Status);
        Click("Interruption_Quit");
        Assert.True(Host.RunUntil(() => Host.ActiveScene == 0, 5));
        // Quitting to the menu writes Results.png under persistentDataPath.
        Assert.True(File.Exists(Path.Combine(Application.persistentDataPath, "Results", "Results.png")));
    }

    [Fact]
    public void AutovalidationGoesOnAndTheLastTrialEnds()
    {
        Variables.Instance.Autovalidation = true;
        // Condition 5 reaches End after trial index 2, so autovalidation must carry trials 0 and 1
        // through without a popup.
        _data.CurrentConditionIndex = 5;
        _data.CurrentTrialIndex = 0;
        Click("StartTestButton");
        Assert.True(Host.RunUntil(() => _data.CurrentTrialIndex == 2, 40));
        Assert.NotNull(Variables.Instance.GetResult(5, 1));

        Assert.True(Host.RunUntil(() => State is End, 20));
        Assert.NotNull(Variables.Instance.GetResult(5, 2));
        Assert.False(Shown("InterruptionButton") || Shown("ValidationPopup"));
    }

    [Fact]
    public void BackInTheMenuWithEscapeTheProgramStillQuits()
    {
        // Waiting for INIT_SCN6 means the SCN6 server is already up when Escape leaves the scene
        // and the program quits.
        Assert.True(Host.RunUntil(() => _rig.Scn6Log.Contains("INIT_SCN6"), 20));
        Input.PressKey(KeyCode.Escape);
        Assert.True(Host.RunUntil(() => Host.ActiveScene == 0, 5));
        Host.RunFor(1);
        Application.Quit();
        Assert.True(Host.RunUntil(() => Host.HasQuit, 5));
    }
}
