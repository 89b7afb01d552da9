/*
 * Shows a recurring tip pointing at the laser button until Pass destroys it. Create spawns it from
 * a prefab, and EXAwake registers the instance and attaches it to the main view root.
 */
using DG.Tweening;
using UnityEngine;
public class LaserLead : EXMonoBehaviour {
    public static LaserLead Instance;

    float time=0;
    public override void EXAwake() {
        base.EXAwake();
        Instance = this;
        transform.SetParent(ViewRoot.Main.transform, false);
    }
    public override void EXFixedUpdate() {
        base.EXFixedUpdate();
        time += Time.fixedDeltaTime;
        // The prompt is shown again after every four seconds of fixed time.
        if(time > 4) {
            time = 0;
            PromptBox.Create(PropButton.LaserInstance.transform.position, LanguageManager.Get("Using laster to make game easy"), null, "hlddd/未标题-2-恢复的_0005_图层-38.png", 1);
        }
    }
    public static void Pass() {
        if (Instance != null) {
            Destroy(Instance.gameObject);
            // The count rises only when a guide instance exists to destroy.
            GameData.LaserLeadCount++;
        }
    }
    public static void Create() {
        PrefabManager.New("LaserLead");
    }
}
