/*
 * Sets z from y once at Start; the empty LateUpdate stops the per-frame updates.
 */
using UnityEngine;

public class StaticMapObj : MapObj
{
    protected override void Start ()
    {
        base.Start();
        SetPosition();
	}

    protected override void LateUpdate()
    {
    }
}
