/*
 * Arena variant of the status window, whose overrides each just call the base implementation.
 */
using UnityEngine;

public class ArenaStatusWin : StatusWin {

	int crtArena = 0;

	protected override void Awake() {
		base.Awake();
	}

	void Update() {
	}

	protected override void Reset() {
		base.Reset();
	}

	public override void Refresh() {
		base.Refresh();
	}

	protected override void OnDisable() {
		base.OnDisable();
	}
}
