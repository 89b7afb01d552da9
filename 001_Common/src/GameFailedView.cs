/// <summary>
/// Lost-level screen. GameControl.DoRevive picks the revive path (free, Spin prop, ad, payment)
/// and removes this view once the level goes on.
/// </summary>
public class GameFailedView : View<GameFailedView>
{
    public void Revive()
    {
        GameControl.Instance.DoRevive();
    }

    public void RestartLevel()
    {
        GameControl.Instance.RestartLevel();
    }

    public void QuitLevel()
    {
        GameControl.Instance.QuitLevel();
    }
}
