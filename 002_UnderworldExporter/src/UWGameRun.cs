/*
 * Reports whether the session is the second game and whether a world runs, from the UW2 start or
 * the loaded level.
 */
using UWDataImport.UWData;

public static class UWGameRun
{
    public static bool IsSecondGame => UWGameSession.Current.Game.Game == UWGame.UW2;
    public static bool IsWorldRunning => UWGameStartUw2.IsRunning || ( UWScene.LevelLoader != null && UWScene.LevelLoader.HasWorld );
    public static bool IsSecondGameWorld => UWGameStartUw2.IsRunning;
}
