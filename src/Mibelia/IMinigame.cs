namespace Mibelia
{
    /// <summary>
    /// Minigame contract of three calls: show a tutorial, start the game and stop it.
    /// </summary>
    public interface IMinigame
    {
        void ShowTutorial();
        void StartGame();
        void StopGame();
    }
}
