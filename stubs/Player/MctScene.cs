// Stands in for the Unity player's MCT scene (build index 1): the managers, the screen's widgets and the
// state machine's SharedData, built in code and wired as the scene file would.
using System.Collections.Generic;
using LorreNix.PlatformPackage;
using MCT;
using MCT.StateMachine;
using MCT.UI;
using UnityEngine;
using UnityEngine.UI;
using UnityEngine.UI.Extensions;

public static partial class Scenes
{
    public static void BuildMct()
    {
        var staticVR = Go("StaticVR_Manager").AddComponent<StaticVR_Manager>();
        staticVR.staticVRUsage = Usage.Needed;
        staticVR.StaticVRModelSettings.platformSize = staticVR.MotionVRModelSettings.platformSize = PlatformDimensions.singleSensorsCenters;
        staticVR.StaticVRModelSettings.platformSpace = staticVR.MotionVRModelSettings.platformSpace = PlatformDimensions.sensorArea - PlatformDimensions.singleSensorsCenters;
        Go("StaticVR_Controller").AddComponent<StaticVR_Controller>();
        var motionVR = Go("MotionVR_Manager").AddComponent<MotionVR_Manager>();
        motionVR.motionVRUsage = MotionVR_Manager.Usage.Disabled;
        motionVR.motionVRPlusUsage = MotionVR_Manager.Usage.Needed;
        motionVR.verbose = false;
        Go("MotionVR_Controller").AddComponent<MotionVR_Controller>().controlType = MotionVR_Controller.ControlType.Custom;
        Go("Variables").AddComponent<Variables>();

        var data = Go("MCTStateMachine").AddComponent<MCTStateMachine>().SharedData;
        var canvas = Go("MCTCanvas");
        data.StartButton = Button("StartTestButton", canvas, "Start", null);
        data.InterruptionButton = Button("InterruptionButton", canvas, "Interrupt", null);
        data.InterruptionButton.gameObject.SetActive(false);

        var symmetry = Go("SymmetryIndicator", canvas).AddComponent<SymmetryIndicator>();
        symmetry.Gauge = symmetry.gameObject.AddComponent<Image>();
        Set(Go("StatokinesigramManager").AddComponent<StatokinesigramManager>(), "_symmetryIndicator", symmetry);

        var drawers = Go("LineRendererDrawers");
        var drawerLeft = Go("DrawerLeft", drawers).AddComponent<UILineRendererDrawer>();
        drawerLeft.LeftFoot = true;
        var drawerRight = Go("DrawerRight", drawers).AddComponent<UILineRendererDrawer>();
        data.LineRendererDrawers.AddRange(new[] { drawerLeft, drawerRight });

        var conditions = Go("Conditions", canvas);
        for (int c = 0; c < 6; c++)
        {
            var condition = Go("Condition_" + c, conditions).AddComponent<Condition>();
            condition.ProgressBar = Go("ProgressBar", condition.gameObject).AddComponent<ProgressBar>();
            condition.ProgressBar.Fill = condition.ProgressBar.gameObject.AddComponent<Image>();
            condition.ProgressBar.Fill.fillAmount = 0;
            for (int t = 0; t < 3; t++)
            {
                var status = Go("Trial_" + (t + 1), condition.gameObject).AddComponent<StatusChanger>();
                status.Image = status.gameObject.AddComponent<Image>();
                status.Text = Label("Status", status.gameObject, "");
                status.Status = StatusChanger.StatusTypes.Pending;
                condition.StatusChangers.Add(status);
            }
            condition.COPLeft = Marker("COPLeft", condition.gameObject);
            condition.COPRight = Marker("COPRight", condition.gameObject);
            condition.UILineRendererDrawerLinkLeft = Graph("GraphLeft", condition.gameObject, drawerLeft);
            condition.UILineRendererDrawerLinkRight = Graph("GraphRight", condition.gameObject, drawerRight);
            data.UIConditions.Add(condition);
        }

        var positioning = Go("WeightSymmetryPopup", canvas);
        data.WeightSymmetryPopup = positioning.AddComponent<WeightSymmetryPopup>();
        Label("Message", positioning, "Stand still, your weight on both feet");
        data.CircularProgressIndicator = Go("CircularProgressIndicator", positioning).AddComponent<CircularProgressIndicator>();
        data.CircularProgressIndicator.Fill = data.CircularProgressIndicator.gameObject.AddComponent<Image>();
        data.CircularProgressIndicator.CanvasGroup = data.CircularProgressIndicator.gameObject.AddComponent<CanvasGroup>();
        data.CircularProgressIndicator.Fill.fillAmount = 0;
        positioning.SetActive(false);

        var interruption = Go("InterruptionPopup", canvas);
        data.InterruptionPopup = interruption.AddComponent<InterruptionPopup>();
        Label("Message", interruption, "Test interrupted");
        data.InterruptionPopup.RedoButton = Button("Interruption_Redo", interruption, "Redo", null);
        data.InterruptionPopup.QuitButton = Button("Interruption_Quit", interruption, "Quit", null);
        interruption.SetActive(false);

        var validation = Go("ValidationPopup", canvas);
        data.ValidationPopup = validation.AddComponent<ValidationPopup>();
        data.ValidationPopup.NextTranslationText = Label("NextTranslation", validation, "");
        data.ValidationPopup.ValidateButton = Button("Validation_Validate", validation, "Validate", null);
        data.ValidationPopup.RedoButton = Button("Validation_Redo", validation, "Redo", null);
        data.ValidationPopup.QuitButton = Button("Validation_Quit", validation, "Quit", null);
        validation.SetActive(false);

        // The results: each panel is also saved as a picture on quitting.
        var results = Go("Results", canvas);
        var setter = Go("ResultsSetter").AddComponent<ResultsSetter>();
        var tabular = Go("ResultTabular", results).AddComponent<ResultTabular>();
        for (int c = 0; c < 6; c++)
        {
            var row = new ResultTabular.Row { Cells = new List<Text>() };
            var rowObject = Go("Row_" + c, tabular.gameObject);
            foreach (var cell in new[] { "ReactionTimeLeft", "ReactionTimeRight", "VelocityTop", "VelocityBottom", "WeightSymmetry" })
                row.Cells.Add(Label(cell, rowObject, "-"));
            tabular.Rows.Add(row);
        }
        Set(setter, "_resultTabular", tabular);
        var reactionTimes = Go("ReactionTimeCharts", results);
        var velocities = Go("VelocityCharts", results);
        foreach (var chart in new[] { "_reactionTimeLeft", "_reactionTimeRight", "_velocityTop", "_velocityBottom" })
        {
            var panel = chart.StartsWith("_reaction") ? reactionTimes : velocities;
            Set(setter, chart, Chart<DualBarChart>(chart.Substring(1), panel));
            Set(setter, chart + "Norm", Chart<BarChart>(chart.Substring(1) + "Norm", panel));
        }
        var symmetries = Go("WeightSymmetryResults", results);
        var widgets = new List<WeightSymmetryResultWidget>();
        for (int c = 0; c < 6; c++)
        {
            var widget = Go("WeightSymmetry_" + c, symmetries).AddComponent<WeightSymmetryResultWidget>();
            widget.NormFill = Go("Norm", widget.gameObject).AddComponent<Image>();
            widget.SymmetryFill = Go("Symmetry", widget.gameObject).AddComponent<Image>();
            widgets.Add(widget);
        }
        Set(setter, "_weightSymmetries", widgets);

        var save = Go("SaveManager").AddComponent<SaveManager>();
        var container = Go("RenderCanvas").AddComponent<Canvas>();
        save.ImageRenderInfos.Add(Render(tabular.gameObject, container, "Results", "Resultats"));
        save.ImageRenderInfos.Add(Render(reactionTimes, container, "ReactionTimes", "TempsDeReaction"));
        save.ImageRenderInfos.Add(Render(velocities, container, "Velocities", "Vitesses"));
        save.ImageRenderInfos.Add(Render(symmetries, container, "WeightSymmetry", "SymetrieDesAppuis"));

        data.QuitManager = Go("QuitManager").AddComponent<QuitManager>();
        data.QuitManager.menuSceneIndex = 0;
    }

    static GameObject Marker(string tag, GameObject parent)
    {
        var marker = Go(tag, parent);
        marker.tag = tag;
        marker.AddComponent<PlateCOPPlacement>();
        marker.AddComponent<Image>();
        return marker;
    }

    static UILineRendererDrawerLink Graph(string name, GameObject parent, UILineRendererDrawer drawer)
    {
        var graph = Go(name, parent);
        var link = graph.AddComponent<UILineRendererDrawerLink>();
        link.Drawer = drawer;
        link.Graph = graph.AddComponent<UILineRenderer>();
        return link;
    }

    static T Chart<T>(string name, GameObject parent) where T : BarChart
    {
        var chart = Go(name, parent).AddComponent<T>();
        for (int i = 0; i < 6; i++)
        {
            chart.Bars.Add(Go("Bar_" + i, chart.gameObject).AddComponent<Image>());
            chart.Values.Add(Label("Value_" + i, chart.gameObject, ""));
        }
        return chart;
    }

    static ImageRenderInfo Render(GameObject panel, Canvas container, string english, string french)
    {
        return new ImageRenderInfo
        {
            RenderTexture = new RenderTexture(800, 600, 24), WhiteBackground = true, DeleteWhiteEdges = true,
            EnglishName = english, FrenchName = french, ObjectToClone = panel, Container = container
        };
    }
}
