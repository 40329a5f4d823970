namespace MCT.UI
{
    /// <summary>
    /// A results chart of ResultsSetter, drawn on the scale it shares with its norm chart
    /// </summary>
    public class DualBarChart : BarChart
    {
    }
}
