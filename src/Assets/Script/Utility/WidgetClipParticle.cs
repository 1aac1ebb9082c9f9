/*
 * Clips the materials of child particle renderers to a UI widget's rectangle. The rectangle is
 * recomputed on enable, on the widget's onChange, on RefreshRange, and every LateUpdate while
 * isRangeUpdate is set.
 */
using UnityEngine;

public class WidgetClipParticle : MonoBehaviour {
	public UIWidget widget;
	bool _isRangeUpdate;
	public bool isRangeUpdate{
		set{
			_isRangeUpdate = value;
		}
	}

	void OnEnable(){
		if (widget != null) {
			// Removing before adding keeps repeated enables from attaching the handler twice.
			widget.onChange -= OnDimensionsChanged;
			widget.onChange += OnDimensionsChanged;
		}
		_refreshClipRange ();
	}

	void OnDisable(){
		if (widget != null) {
			widget.onChange -= OnDimensionsChanged;
		}
	}

	void OnDimensionsChanged(){
		_refreshClipRange ();
	}

	void LateUpdate(){
		if (_isRangeUpdate) {
			_refreshClipRange ();
		}
	}

	public void RefreshRange(){
		_refreshClipRange ();
	}

	void _refreshClipRange(){
		if (widget == null)
			return;
		Vector4 range = Vector4.zero;
		range.x = widget.transform.position.x;
		range.y = widget.transform.position.y;
		range.z = widget.width * widget.root.transform.localScale.x;
		range.w = widget.height * widget.root.transform.localScale.y;
		// Treating the position as the center, subtracting half the scaled size gives the minimum
		// corner. For example, x 0 with width 200 and root scale 0.01 gives a size of 2, so min is
		// -1 and max is 1.
		range.x -= range.z * .5f;
		range.y -= range.w * .5f;

		ParticleSystemRenderer[] renderers = GetComponentsInChildren<ParticleSystemRenderer> ();
		foreach (var renderer in renderers) {
			if (renderer.sharedMaterial == null)
				continue;
			renderer.sharedMaterial.SetFloat ("_MinX", range.x);
			renderer.sharedMaterial.SetFloat ("_MinY", range.y);
			renderer.sharedMaterial.SetFloat ("_MaxX", range.x + range.z);
			renderer.sharedMaterial.SetFloat ("_MaxY", range.y + range.w);
		}
	}
}
