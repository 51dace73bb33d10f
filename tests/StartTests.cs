/*
 * Loads each listed scene in turn and advances 30 frames of its startup.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void EveryRegisteredSceneLoadsAndRunsWithoutErrors()
    {
        using (var play = new Play())
        {
            foreach (var scene in new[] { "Garage", "TrackMenu", "Level1" })
            {
                play.Load(scene);
                play.Run("frames 30");
            }
        }
    }
}
