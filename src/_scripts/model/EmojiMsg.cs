/*
 * Animates a pooled emoji bubble each time it is enabled: it resets alpha, scales in, slides to x
 * 350, fades after one second and returns to the pool when the background fade ends.
 */
using UnityEngine;

public class EmojiMsg : MonoBehaviour {
    public UISprite sprite;
    public UISprite bg;

    void OnEnable()
    {
        sprite.alpha = 1.0f;
        bg.alpha = 1.0f;

        this.transform.localScale = Vector3.zero;
        TweenScale.Begin(this.gameObject, 0.3f, Vector3.one);
        TweenPosition.Begin(this.gameObject, 1.5f, new Vector3(350, this.transform.localPosition.y, 0));

        var ta = TweenAlpha.Begin(bg.gameObject, 0.3f, 0, 0);
        ta.delay = 1.0f;
        ta.AddOnFinished(() =>
        {
            GameObjectPool.Recycle(this.gameObject, "Prefabs/MsgEmoji");
        });

        ta = TweenAlpha.Begin(sprite.gameObject, 0.3f, 0, 0);
        ta.delay = 1.0f;
    }
}
