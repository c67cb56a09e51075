namespace BRADEVAN
{
    /// <summary>A renamed value: CurrentValue becomes NewValue, or is dropped when NewValue is null.</summary>
    public class ModifiedValue
    {
        public string CurrentValue { get; set; }
        public string NewValue { get; set; }

        public ModifiedValue(string currentValue, string newValue)
        {
            CurrentValue = currentValue;
            NewValue = newValue;
        }
    }
}
