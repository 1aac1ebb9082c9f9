/*
 * Each LateUpdate sets z from y as y × 0.01, plus 40 for ground objects, so y = 5 gives 0.05 or
 * 40.05.
 */
using UnityEngine;

public class MapObj : MonoBehaviour
{
    public bool isGround = false;
    protected Transform selfTrans;

    protected virtual void Start ()
    {
		selfTrans = transform;
	}

    protected virtual void LateUpdate()
    {
        SetPosition();
    }

    public void SetPosition()
    {
        Vector3 pos = selfTrans.position; 

        if (isGround)
        {
            pos.z = pos.y * 0.01f + 40;
        }
        else
        {
            pos.z = pos.y * 0.01f;
        }
	    selfTrans.position = pos;
	}
}
