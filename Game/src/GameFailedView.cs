/// <summary>
/// Lost-level screen. GameControl.DoRevive picks the revive path (free, Spin prop, ad, payment)
/// and removes this view once the level goes on; DeclineRevive settles a level with stars won.
/// </summary>
public class GameFailedView : View<GameFailedView>
{
    public void Revive()
    {
        GameControl.Instance.DoRevive();
    }

    /// <summary>
    /// The revive declined: a level settles with the stars it has won (GameSettlementView). An
    /// endless round wins no stars, so it keeps this screen.
    /// </summary>
    public void DeclineRevive()
    {
        if (BeadWheel.Instance.StarCount < 1) return;
        Remove();
        GameControl.Instance.OnGameSettlement();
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
