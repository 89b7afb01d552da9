/*
 * Mirrors installed beads as separate objects, each keyed by its point key, parented under this
 * object and placed with BeadWheel.Key2Pos. Every add, and every removal of a stored key, asks
 * AnotherCamera to draw once.
 */
using UnityEngine;
using System.Collections.Generic;
using DG.Tweening;

public class AnotherBeadWheel : EXMonoBehaviour {
	public static AnotherBeadWheel Instance = null;
	public Dictionary<string, AnotherBead> beads = new Dictionary<string, AnotherBead>();
	
	public override void EXAwake() {
		base.EXAwake();
		Instance = this;
	}
	
	public override void EXStart() {
		base.EXStart();
	}
	
	/// <summary>
	/// Destroys every stored bead object before emptying the dictionary; no redraw is requested.
	/// </summary>
	public void Reset() {
		foreach(var p in beads) {
			GameObject.Destroy(p.Value.gameObject);
		}
		beads.Clear();
	}
	
	public AnotherBead AddBead(Point p, Bead bead) {
		AnotherBead ab = AnotherBead.Create(bead);
		ab.transform.SetParent(transform, false);
		ab.point = p;
		ab.transform.localPosition = BeadWheel.Key2Pos(ab.point.key);
		beads[ab.point.key] = ab;
		AnotherCamera.Instance.Draw();
		return ab;
	}
	
	public AnotherBead AddBead(int x, int y, Bead bead) {
		return AddBead(new Point(x, y), bead);
	}
	public void RemoveBead(Point p) {
		if(beads.ContainsKey(p.key)) {
			GameObject.Destroy(beads[p.key].gameObject);
			beads.Remove(p.key);
			AnotherCamera.Instance.Draw();
		}
	}
	
	public void BreakIce(Point p) {
		if(beads.ContainsKey(p.key)) {
			beads[p.key].BreakIce();
		}
	}
}
