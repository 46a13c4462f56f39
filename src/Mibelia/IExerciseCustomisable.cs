namespace Mibelia
{
    /// <summary>
    /// Lets a component receive an ExerciseCustom value through a single setter.
    /// </summary>
    public interface IExerciseCustomisable
    {
        void SetExercise(ExerciseCustom exercise);
    }
}
