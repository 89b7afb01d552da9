using UnityEngine;

/// <summary>
/// Picks the quality level GFXQuality starts from; a platform's selector fills InitQuality and
/// InitCorrentQuality in Initialize.
/// </summary>
public class GFXQualitySelector : MonoBehaviour
{
    public GFXQuality.EQualityLevel InitQuality;
    public GFXQuality.EQualityLevel InitCorrentQuality;

    public virtual void Initialize()
    {
    }

    public virtual void OnAppPause(bool bPause)
    {
    }

    public virtual void OnEnterGameMode()
    {
    }

    public virtual void OnExitGameMode(GFXQuality.Settings settings)
    {
    }

    public virtual void Tick()
    {
    }
}
