using UnityEngine;

public class EXMonoBehaviour : MonoBehaviour {

    /// <summary>
    /// Set by InitView during the warm-up: an object awakened while it is set stays inert for its
    /// whole life, so the copies InitView destroys after the flag is cleared run no EXOnDestroy.
    /// </summary>
    public static bool Preloading;

    bool inert;

    void Awake() {
        inert = Preloading;
        if (!inert) EXAwake();
    }

    void Start() {
        if (!inert) EXStart();
    }

    void Update() {
        if (!inert) EXUpdate();
    }

    void FixedUpdate() {
        if (!inert) EXFixedUpdate();
    }

    void OnDestroy() {
        if (!inert) EXOnDestroy();
    }

    public virtual void EXAwake() {
    }

    public virtual void EXStart() {
    }

    public virtual void EXUpdate() {
    }

    public virtual void EXFixedUpdate() {
    }

    public virtual void EXOnDestroy() {
    }
}
