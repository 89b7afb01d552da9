/*
 * Logs every 2D trigger entry. For a Bead it logs a second message, chosen by whether the bead is
 * in the wheel.
 */
using UnityEngine;

/// <summary>
/// 最外层边界墙壁
/// </summary>
public class Wall : EXMonoBehaviour {
    void OnTriggerEnter2D(Collider2D collider) {
        Debug.Log("OnTriggerEnter2D");
        Bead bead = collider.gameObject.GetComponent<Bead>();
        if (bead != null)
        {
            if (bead.inWheel)
            {
                Debug.Log("luan pan");
            }
            else
            {
                Debug.Log("qiu qiu");
            }
        }
    }
}
