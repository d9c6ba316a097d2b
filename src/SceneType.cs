/// <summary>
/// Kind of scene a SceneController sets up; battle scenes get the shadow and mesh setup.
/// </summary>
public enum SceneType
{
    Menu = 0,
    Battle = 1
}
