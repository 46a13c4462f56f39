/// <summary>
/// An effect that two parameterless calls start and stop.
/// </summary>
public interface IQuestionEffect
{
    void StartEffect();
    void StopEffect();
}
