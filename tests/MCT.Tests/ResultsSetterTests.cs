/*
 * Builds a ResultsSetter by hand for the 70–79 age range, sets its private charts, tabular and
 * symmetry widgets through reflection, and checks what SetNorms, SetResult and ResetResult write
 * into them. Each of the four measures gets a DualBarChart for the patient and a BarChart for its
 * norm. These are kept in _charts under their field names so assertions can read them back. There
 * are six rows, six symmetry widgets and six bars per chart. SetNorms runs in the constructor, so
 * the result test starts with the norm charts already filled.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using LorreNix;
using MCT;
using MCT.UI;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ResultsSetterTests : IDisposable
{
    const AgeRange Age = AgeRange.From70To79;
    readonly ResultsSetter _setter = New<ResultsSetter>();
    readonly Dictionary<string, BarChart> _charts = new Dictionary<string, BarChart>();
    readonly ResultTabular _tabular = New<ResultTabular>();
    readonly List<WeightSymmetryResultWidget> _symmetries = new List<WeightSymmetryResultWidget>();

    public ResultsSetterTests()
    {
        // The age range is set before SetNorms, because the norms it draws are looked up by that
        // range.
        Singleton<Variables>.Instance.AgeRange = Age;
        foreach (var name in new[] { "_reactionTimeLeft", "_reactionTimeRight", "_velocityTop", "_velocityBottom" })
        {
            // The names are those of ResultsSetter's private fields; each measure has a patient
            // chart and a chart suffixed Norm.
            Wire(name, Chart<DualBarChart>(name));
            Wire(name + "Norm", Chart<BarChart>(name + "Norm"));
        }
        for (int i = 0; i < 6; i++)
        {
            // Five cells per row, matching the five values SetResult writes: left and right
            // reaction time, top and bottom velocity, then symmetry.
            _tabular.Rows.Add(new ResultTabular.Row { Cells = Enumerable.Range(0, 5).Select(j => New<Text>()).ToList() });
            var widget = New<WeightSymmetryResultWidget>();
            widget.NormFill = New<Image>();
            widget.SymmetryFill = New<Image>();
            _symmetries.Add(widget);
        }
        Wire("_resultTabular", _tabular);
        Wire("_weightSymmetries", _symmetries);
        _setter.SetNorms();
    }

    public void Dispose() => Host.Reset();

    /// <summary>
    /// Each component gets its own GameObject, named after the type.
    /// </summary>
    static T New<T>() where T : Component => new GameObject(typeof(T).Name).AddComponent<T>();

    T Chart<T>(string name) where T : BarChart
    {
        var chart = New<T>();
        chart.Bars = Enumerable.Range(0, 6).Select(i => New<Image>()).ToList();
        chart.Values = Enumerable.Range(0, 6).Select(i => New<Text>()).ToList();
        _charts[name] = chart;
        return chart;
    }

    /// <summary>
    /// GetField returns null for a name ResultsSetter lacks, so a misspelt field fails here with a
    /// NullReferenceException.
    /// </summary>
    void Wire(string field, object value) =>
        typeof(ResultsSetter).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(_setter, value);

    [Fact]
    public void SetNormsFillsTheNormChartsAndTheSymmetryNormsOfTheAgeRange()
    {
        var reactionTimes = Variables.GetNorms(Age, ResultSection.ReactionTime_Right);
        var tops = Variables.GetNorms(Age, ResultSection.MeanVelocity_Top);
        var bottoms = Variables.GetNorms(Age, ResultSection.MeanVelocity_Bottom);

        for (int i = 0; i < 6; i++)
        {
            // Norm values are shown with two decimals.
            Assert.Equal(reactionTimes[i].ToString("F2"), _charts["_reactionTimeRightNorm"].Values[i].text);
            // Norm bars are scaled against the largest norm of the series, so that norm fills its
            // bar completely.
            Assert.Equal(reactionTimes[i] / reactionTimes.Max(), _charts["_reactionTimeRightNorm"].Bars[i].fillAmount, 3);
            // top and bottom velocities share the top's scale
            Assert.Equal(bottoms[i] / tops.Max(), _charts["_velocityBottomNorm"].Bars[i].fillAmount, 3);
            // Each symmetry widget's norm fill is the age range's norm range for that index, taken
            // unchanged.
            Assert.Equal(Variables.GetWeightSymmetryNormRange(Age, i), _symmetries[i].NormFill.fillAmount);
            // The patient bars stay hidden until a result is set.
            Assert.False(_charts["_reactionTimeLeft"].Bars[i].gameObject.activeSelf);
        }
    }

    [Fact]
    public void SetResultFillsTheRowBarsAndWidgetOnTheGroupScaleThenResetResultClearsThem()
    {
        var foot = new OneFootResult { ReactionTime = .5f, VelocityTop = 15, VelocityBottom = 2 };
        // Both feet carry the same values, so the estimated velocities become 30 and 4, double the
        // per-foot 15 and 2, as the cells below show.
        _setter.SetResult(2, new Result { FootResults = (foot, foot), WeightSymmetry = .5f }.EstimateVelocitiesFromFootResults());

        Assert.Equal(new[] { .5f, .5f, 30f, 4f, .5f }.Select(v => v.ToString("F2")), _tabular.Rows[2].Cells.Select(cell => cell.text));
        // A reaction time of 0.5 is the largest value on its scale, so its bar is full.
        Assert.Equal(1f, _charts["_reactionTimeLeft"].Bars[2].fillAmount);
        // The first norm, 0.2, is now scaled against the result's 0.5 rather than against the
        // norms alone, giving 0.4.
        Assert.Equal(.2f / .5f, _charts["_reactionTimeLeftNorm"].Bars[0].fillAmount, 3);
        // The bottom velocity 4 is drawn on the top's scale of 30.
        Assert.Equal(4f / 30f, _charts["_velocityBottom"].Bars[2].fillAmount, 3);
        // The shared maximum of 30 is also pushed to the top-velocity norm chart as its override.
        Assert.Equal(30f, _charts["_velocityTopNorm"].maximumOverrideVal);
        // A symmetry of 0.5 gives a fill of 0.75 in red; the reset below brings the fill back to
        // 0.5.
        Assert.Equal(.75f, _symmetries[2].SymmetryFill.fillAmount);
        Assert.Equal(Color.red, _symmetries[2].SymmetryFill.color);

        _setter.ResetResult(2);

        // The reset writes "-" into every cell of the row, hides the bars and empties the value
        // texts.
        Assert.All(_tabular.Rows[2].Cells, cell => Assert.Equal("-", cell.text));
        Assert.False(_charts["_velocityTop"].Bars[2].gameObject.activeSelf);
        Assert.Equal("", _charts["_velocityTop"].Values[2].text);
        Assert.Equal(.5f, _symmetries[2].SymmetryFill.fillAmount);
    }
}
