/*
 * Starts several particle systems and a fading trail for a given duration. Update then counts that
 * time down each frame and, when it runs out, stops the particles and hides the trail object.
 */
using UnityEngine;

public class ShurikenTrail : MonoBehaviour {
    public ParticleSystem[] particles;
    public SM_trailFadeCharp trail;
    float timer;

    public void Play(Attack target, float time)
    {
        // Ends about one smoothed frame early; e.g. time 1 at 60 fps gives roughly 0.983.
        timer = time - Time.smoothDeltaTime;

        for (int i = 0; i < particles.Length; i++)
        {
            var ps = particles[i];
            if(ps != null)
            {
                ps.Play();
            }
        }

        trail.stayTime = time - Time.smoothDeltaTime * 2f;
    }

    void Update()
    {
        if (timer > 0f)
        {
            timer -= Time.deltaTime;
            if (timer <= 0f)
            {
                for (int i = 0; i < particles.Length; i++)
                {
                    var ps = particles[i];
                    if (ps != null)
                    {
                        ps.Stop();
                    }
                }
                trail.gameObject.SetActive(false);
            }
        }
    }
}
