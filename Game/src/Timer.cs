using System;
using System.Collections;
using UnityEngine;

/// <summary>
/// Runs actions after a delay, on a hidden runner object.
/// </summary>
public class Timer : MonoBehaviour {

    static Timer runner;

    public static void DelayToDo(Action action, float seconds) {
        Run(Delay(null, false, action, seconds));
    }

    /// <summary>
    /// Nothing runs once the owner is destroyed.
    /// </summary>
    public static void DelayToDo(MonoBehaviour owner, Action action, float seconds) {
        Run(Delay(owner, true, action, seconds));
    }

    static void Run(IEnumerator routine) {
        if (runner == null) {
            runner = new GameObject("Timer").AddComponent<Timer>();
        }
        runner.StartCoroutine(routine);
    }

    static IEnumerator Delay(MonoBehaviour owner, bool owned, Action action, float seconds) {
        yield return new WaitForSeconds(seconds);
        if (!owned || owner != null) action();
    }
}
