namespace MCT
{
    /// <summary>
    /// Result sections: reaction time, mean velocity and weight symmetry, each split into two
    /// parts.
    /// </summary>
    public enum ResultSection
    {
        ReactionTime_Left,
        ReactionTime_Right,
        MeanVelocity_Top,
        MeanVelocity_Bottom,
        WeightSymmetry_Left,
        WeightSymmetry_Right
    }
}
