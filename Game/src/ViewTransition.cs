/*
 * Fades a black full-screen cover in over the UI, runs the action under it, then fades it out; the
 * cover is made once under ViewRoot.Main and reused. Overlapping calls share it: count holds the
 * calls not yet past their action, so only the call that brings it to zero fades out, and a new
 * call cuts short a fade-out already running. Each call is bracketed by ProtectImage.Add and Sub.
 */
using System;
using System.Collections;
using UnityEngine;
using UnityEngine.UI;

/// <summary>
/// A black full-screen cover over ViewRoot: fades in, waits the delay, runs the action under it,
/// fades out.
/// </summary>
public class ViewTransition : MonoBehaviour {

    const float fadeInTime = 0.1f;
    const float fadeOutTime = 0.3f;

    static ViewTransition main;
    CanvasGroup canvasGroup;
    int count;

    public static void Cover(Action action, float delay = 0) {
        if (main == null) {
            var go = new GameObject("ViewTransition");
            go.transform.SetParent(ViewRoot.Main.transform, false);
            go.AddComponent<Image>().color = Color.black;
            main = go.AddComponent<ViewTransition>();
            main.canvasGroup = go.AddComponent<CanvasGroup>();
            main.canvasGroup.alpha = 0;
        }
        main.StartCoroutine(main.DoCover(action, delay));
    }

    IEnumerator DoCover(Action action, float delay) {
        ProtectImage.Add(false);
        count++;
        ToTop();
        // Starts from the current alpha: at 60 frames a second each step adds about 0.17, so a
        // full fade-in takes about 6 frames.
        while (canvasGroup.alpha < 1) {
            canvasGroup.alpha = Mathf.Min(1, canvasGroup.alpha + Time.deltaTime / fadeInTime);
            yield return null;
        }
        if (delay > 0) yield return new WaitForSeconds(delay);
        action();
        // Views made by the action were added above the cover.
        ToTop();
        count--;
        while (count == 0 && canvasGroup.alpha > 0) {
            canvasGroup.alpha = Mathf.Max(0, canvasGroup.alpha - Time.deltaTime / fadeOutTime);
            yield return null;
        }
        ProtectImage.Sub();
    }

    void ToTop() {
        transform.SetSiblingIndex(transform.parent.childCount - 1);
    }
}
