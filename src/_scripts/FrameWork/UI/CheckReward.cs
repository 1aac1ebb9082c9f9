/*
 * Holds inspector-assigned frame, icon and got-label widgets for one reward display.
 */
using UnityEngine;

public class CheckReward : MonoBehaviour
{
    public UISprite frameSpr;
    public UISprite iconSpr;
    public UILabel gotLab;

}
